/*
 * Converts a bound value according to a string code given as the converter parameter. Code "1"
 * yields the value parsed as an int, and every other code yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RenvoVel.Helpers.Converters
{
    public class TypeToTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string conversion = (string)parameter;

            // "?" marks the result optional: a value that will not parse gives null instead of 0.
            bool optional = conversion.Contains("?");
            object returnValue = null;

            try
            {
                // A "!" or "?" is stripped, so "1!" and "1?" act like "1".
                conversion = conversion.Replace("!", "").Replace("?", "");

                if (conversion == "1")
                {
                    // returnValue is the fallback the catch returns. With "1", the value "abc"
                    // gives 0; with "1?" it gives null; "42" gives 42 either way.
                    if (!optional) returnValue = 0;
                    return int.Parse(value.ToString());
                }
                else
                {
                    return returnValue;
                }
            }
            catch
            {
                return returnValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string conversion = (string)parameter;

            try
            {
                if (conversion == "1")
                {
                    string s = value.ToString();
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
