/*
 * Turns bound image bytes into a frozen BitmapImage for display. A null array yields an empty
 * BitmapImage, and an empty array yields null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ByteArrayToImageConverter : IValueConverter
    {
        public ByteArrayToImageConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new BitmapImage();
            var imageData = (byte[])value;
            if (imageData != null)
            {
                result = LoadImage(imageData);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// Decodes the bytes through a memory stream that lives only for the duration of
        /// initialization.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                // PreservePixelFormat keeps the source's pixel format instead of letting the
                // decoder choose one.
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes all pixels during EndInit. This lets the stream be disposed when
                // the using block ends without losing the image.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            // Freezing makes the image read-only, so threads other than the one that created it
            // can use it.
            image.Freeze();
            return image;
        }
    }
}
