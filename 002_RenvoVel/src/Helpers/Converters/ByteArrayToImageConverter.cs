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
            var imagebytes = value as byte[];

            // Anything other than a byte array, or unreadable image data, yields no image instead
            // of an error.
            if (imagebytes == null) return null;

            try
            {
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
