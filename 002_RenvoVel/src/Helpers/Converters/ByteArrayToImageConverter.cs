using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace RenvoVel.Helpers.Converters
{
    public class ByteArrayToImageConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // A string is taken as Base64 image data (the patron and employee pictures). Anything
            // else, or unreadable image data, yields no image instead of an error.
            if (!(value is byte[]) && !(value is string)) return null;

            try
            {
                var imagebytes = value as byte[] ?? System.Convert.FromBase64String((string)value);
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = new MemoryStream(imagebytes);
                bi.EndInit();

                return bi;
            }
            catch
            {
                return null;
            }

        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
