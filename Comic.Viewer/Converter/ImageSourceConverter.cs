/*
 * Turns a bound string into an image source that loads from that absolute address. ConvertBack
 * throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Comic.Viewer.Converter
{
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TryCreate fails for non-string values, for null and for relative or malformed text,
            // and each of these gives null instead of an image source.
            return Uri.TryCreate(value as string, UriKind.Absolute, out var uri) ? ImageSource.FromUri(uri) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
