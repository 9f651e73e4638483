/*
 * Maps bools, strings, ints and decimals to display values. For bools and strings, the parameter
 * holds two choices separated by '|'. Ints and decimals become plain bools, and all other types
 * pass through unchanged.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using System.Globalization;
using EntityWorker.Core.Helper;

namespace Comic.Viewer.Converter
{
    public class OnBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolValue;
            if (value is bool)
            {
                boolValue = (bool)value;
            }
            else
            {
                if (value is String)
                {
                    if (parameter != null)
                    {
                        if (!string.IsNullOrWhiteSpace(value as string))
                        {
                            // A non-blank string picks the last '|' segment, which is the opposite
                            // end from a true bool: with "On|Off", "abc" gives "Off" and "" gives
                            // "On".
                            return parameter.ToString().Split('|').LastOrDefault();
                        }
                        else
                        {
                            return parameter.ToString().Split('|').FirstOrDefault();
                        }
                    }
                    else
                    {
                        // With no parameter, a string becomes a bool that is true only when the
                        // string has non-whitespace text.
                        return !string.IsNullOrWhiteSpace(value as string);
                    }
                }
                if (value is int)
                {
                    // Ints and decimals ignore the parameter: values above zero are true, and zero
                    // or negative values are false.
                    if (MethodHelper.ConvertValue<int>(value) > 0)
                    {
                        return true;
                    }
                    return false;
                }

                if (value is decimal)
                {
                    if (MethodHelper.ConvertValue<decimal>(value) > 0)
                    {
                        return true;
                    }
                    return false;
                }

                // Null and any type not handled above come back exactly as they were passed in.
                return value;
            }
            // With "On|Off", true gives "On" and false gives "Off". A parameter without '|'
            // returns its whole text in both cases, because its first and last segments are the
            // same.
            if (parameter != null)
            {
                if (!boolValue)
                {
                    return parameter.ToString().Split('|').LastOrDefault();
                }
                else
                {
                    return parameter.ToString().Split('|').FirstOrDefault();
                }
            }
            else
            {
                if (!boolValue)
                {
                    // With no parameter, bools fall back to fixed "Yes" and "No" text.
                    return "No";
                }
                else
                {
                    return "Yes";
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
