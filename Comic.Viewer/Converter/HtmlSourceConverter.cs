/*
 * Wraps the bound value's text in a div that sets a 10px font, so it can be shown as HTML.
 * ConvertBack is not supported and throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Comic.Viewer.Converter
{
    public class HtmlSourceConverter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return "<div style='font-size:10px'>"+ value.ToString() + "</div>";
            }
            // A null value gives an empty string, not an empty div.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
