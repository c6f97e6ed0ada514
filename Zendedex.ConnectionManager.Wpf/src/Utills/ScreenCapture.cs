using System;
using System.Drawing;
using static Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils.User32;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    /// <summary>
    /// Captures a window's content for session recording, also when other windows cover it.
    /// </summary>
    public class ScreenCapture
    {
        /// <summary>
        /// PrintWindow flag that includes content drawn by DirectX/DWM (as the RDP client draws).
        /// </summary>
        private const uint PW_RENDERFULLCONTENT = 0x00000002;

        /// <summary>
        /// The window's current image at its own size.
        /// </summary>
        public Image CaptureWindowForVideo(IntPtr handle)
        {
            var rect = new RECT();
            GetWindowRect(handle, ref rect);

            var width = Math.Max(rect.right - rect.left, 1);
            var height = Math.Max(rect.bottom - rect.top, 1);

            var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                var hdc = graphics.GetHdc();
                try
                {
                    PrintWindow(handle, hdc, PW_RENDERFULLCONTENT);
                }
                finally
                {
                    graphics.ReleaseHdc(hdc);
                }
            }

            return bitmap;
        }
    }
}
