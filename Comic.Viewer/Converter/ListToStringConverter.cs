/*
 * Renders a List<string> as one line with its items separated by spaces, after a prefix taken from
 * the converter parameter.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Comic.Viewer.Converter
{
    public class ListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var list = value as List<string>;
            // Example: the parameter "Tags: " with ["a","b"] gives "Tags: a b". A value that is
            // not a List<string> counts as empty, so only the prefix is left.
            return (parameter ?? "").ToString() + string.Join(" ", (list ?? new List<string>()).ToArray());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
