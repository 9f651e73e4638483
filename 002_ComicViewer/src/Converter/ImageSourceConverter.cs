using System;
using System.Globalization;
using Xamarin.Forms;

namespace Comic.Viewer.Converter
{
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string) != null ? Xamarin.Forms.ImageSource.FromUri(new Uri((value as string))) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
