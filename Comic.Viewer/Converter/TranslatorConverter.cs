/*
 * Turns a Translator into its picker name by using the enum's numeric value as an index into
 * Names. Any other value gives null, and converting back throws.
 */
using System;
using System.Globalization;
using Comic.Modols;
using Xamarin.Forms;

namespace Comic.Viewer.Converter
{
    /// <summary>
    /// A source as the source picker names it.
    /// </summary>
    public class TranslatorConverter : IValueConverter
    {
        /// <summary>
        /// Order must follow the Translator declaration, where BoxNovelDotCom is 0; a value outside
        /// 0–4 throws IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] Names = { "Source One", "Source Two", "Source Three", "Source Four", "Source Five" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Translator translator ? Names[(int)translator] : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
