/*
 * Turns an image name into a relative URI under Resources\Images, adding the optional parameter as
 * a prefix and .png when there is no extension. "logo" with "Icons/" gives
 * "/Resources\Images\Icons/logo.png", and null gives null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace RenvoVel.Helpers.Converters
{
    public class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            var source = "/Resources\\Images\\" + (parameter ?? String.Empty) + value;
            if (!Path.HasExtension(source)) source += ".png";

            return new Uri(source, UriKind.Relative);
        }

        public object ConvertBack(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
