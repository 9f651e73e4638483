/*
 * Converts the bound value to a nullable long and hands it, together with the parameter's text, to
 * a shared round-and-format helper. ConvertBack throws.
 */
using System;
using System.Globalization;
using EntityWorker.Core.Helper;
using Xamarin.Forms;

namespace Comic.Viewer.Converter
{
    public class RoundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter is passed on as null, not as empty text.
            return Helper.RoundAndFormat(MethodHelper.ConvertValue<long?>(value), parameter?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
