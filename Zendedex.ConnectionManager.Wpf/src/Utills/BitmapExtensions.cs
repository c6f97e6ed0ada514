using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// True when every pixel is black (red, green and blue all 0; alpha is ignored), as a capture
        /// of a window that draws nothing comes out. Reads the pixels in one block rather than per
        /// pixel.
        /// </summary>
        public static bool IsAllBlackFast(this Bitmap bitmap)
        {
            using (var argb = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format32bppArgb))
            {
                var data = argb.LockBits(new Rectangle(0, 0, argb.Width, argb.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    var pixels = new int[data.Width];
                    for (var row = 0; row < data.Height; row++)
                    {
                        Marshal.Copy(data.Scan0 + row * data.Stride, pixels, 0, data.Width);
                        foreach (var pixel in pixels)
                        {
                            if ((pixel & 0x00FFFFFF) != 0)
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                finally
                {
                    argb.UnlockBits(data);
                }
            }
        }
    }
}
