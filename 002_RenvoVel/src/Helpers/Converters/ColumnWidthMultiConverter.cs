/*
 * Picks a column width from two flags and a bound width, and remembers the flags it last saw, so
 * only a flag change resizes the column.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RenvoVel.Helpers.Converters
{
    public class ColumnWidthMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            try
            {
                // Values must be bool?, bool? and GridLength; any bad cast makes the result null.
                bool? isFull = (bool?)values[0];
                bool? isLive = (bool?)values[1];
                var width = (GridLength)values[2];

                if (width.IsStar) width = new GridLength(200);

                // A change in isFull wins over isLive. Switching a flag on gives 1 pixel and off
                // gives 200. For example, a first call with isFull true returns 1, and a repeat
                // with the same flags returns the bound width, with star widths becoming 200.
                if (isFull != _isFull)
                {
                    _isFull = isFull;
                    return ((isFull??false) ? new GridLength(1) : new GridLength(200));
                }
                else if (isLive != _isLive)
                {
                    _isLive = isLive;
                    return ((isLive ?? false) ? new GridLength(1) : new GridLength(200));
                }
                else return width;
            }
            catch { return null; }
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { DependencyProperty.UnsetValue };
        }

        private bool? _isFull = false;
        private bool? _isLive = false;
    }
}
