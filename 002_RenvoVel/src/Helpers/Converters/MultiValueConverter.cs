/*
 * Returns a new array holding the bound values in binding order, so one target receives all of
 * them at once.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace RenvoVel.Helpers.Converters
{
    public class MultiValueConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            return values.ToArray();
        }

        public object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
