/*
 * Builds a relative image URI from the bound value and the ConverterParameter. For example, value
 * 3 with parameter "b" gives ..\..\Resources\Images\ms3b.png. A null value or parameter adds
 * nothing to the name.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RenvoVel.Helpers.Converters {
    public sealed class IntToMemberImageConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return new Uri(string.Format(@"..\..\Resources\Images\ms{0}{1}.png", value, parameter), UriKind.Relative);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
