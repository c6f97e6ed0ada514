/*
 * Wraps WPF bitmaps in handles that carry the BitmapInvoker used to reach them, so callers can
 * read size, format and resolution from cached properties and pass the handle back to
 * ImageManipulation for pixel work. The ToHandle extensions are the shorthand used wherever a new
 * bitmap is built. The handle constructor copies pixel width, height, DPI and format once, so
 * these values describe the bitmap as it was when wrapped.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zendedex.ImageDifference
{
    internal static class BitmapExtensions
    {
        internal static BitmapSourceHandle ToHandle(this BitmapSource source, BitmapInvoker invoker)
        {
            return new BitmapSourceHandle(source, invoker);
        }

        internal static WriteableBitmapHandle ToHandle(this WriteableBitmap writeable, BitmapInvoker invoker)
        {
            return new WriteableBitmapHandle(writeable, invoker);
        }
    }

    public class BitmapSourceHandle
    {
        public BitmapSourceHandle(BitmapSource source, BitmapInvoker invoker)
        {
            BitmapSource = source; ;
            Width = source.PixelWidth;
            Height = source.PixelHeight;
            DpiX = source.DpiX;
            DpiY = source.DpiY;
            Format = source.Format;
            Invoker = invoker;
        }

        internal BitmapSource BitmapSource { get; private set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public PixelFormat Format { get; internal set; }
        internal double DpiX { get; set; }
        internal double DpiY { get; set; }
        internal BitmapInvoker Invoker { get; set; }
    }
}
