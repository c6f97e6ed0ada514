/*
 * Encodes a GDI+ Bitmap through the given ImageConverter, casting its ConvertTo result to a byte
 * array.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Zendedex.ImageDifference
{
    public static class ImageConverterExtensionMethods
    {
        public static byte[] GetBytes(this ImageConverter converter, Bitmap image)
        {
            return (byte[]) converter.ConvertTo(image, typeof (byte[]));
        }
    }
}
