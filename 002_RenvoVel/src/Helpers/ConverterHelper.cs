using System;
using System.Globalization;

namespace RenvoVel.Helpers
{
    /// <summary>
    /// Converts amounts between their numeric values and the text boxes that edit them, in the
    /// current culture.
    /// </summary>
    internal static class ConverterHelper
    {
        /// <summary>
        /// A null amount gives null, so the box stays empty.
        /// </summary>
        internal static string ToString(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null when the text is empty or not a number.
        /// </summary>
        internal static double? ToDouble(string text)
        {
            double value;
            if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
            {
                return value;
            }
            return null;
        }
    }
}
