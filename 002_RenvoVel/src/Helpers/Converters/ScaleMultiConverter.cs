/*
 * Returns the uniform scale that fits a Base64 image into a box. values[0] is the image string;
 * values[1] and values[2] are the box width and height as doubles.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace RenvoVel.Helpers.Converters
{
    public class ScaleMultiConverter : IMultiValueConverter
    {
        private BitmapImage bi = null;

        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            try
            {
                // Decoded only on the first call and reused afterwards, so later calls ignore
                // values[0].
                if (bi == null)
                {
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = new MemoryStream(System.Convert.FromBase64String((String)values[0]));
                    bi.EndInit();
                }

                var scaleX = (double)values[1] / bi.Width;
                var scaleY = (double)values[2] / bi.Height;

                // The smaller factor keeps the aspect ratio: a 400×200 image in a 200×200 box
                // gives min(0.5, 1) = 0.5.
                return Math.Min(scaleX, scaleY);
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
