using System.Drawing;
using System.Windows.Forms;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    /// <summary>
    /// Renders a Windows Forms control (the SSH terminal) into an image for screenshots.
    /// </summary>
    public static class WinFormsControlPainter
    {
        public static Image PaintControl(int width, int height, Control control)
        {
            var bitmap = new Bitmap(width, height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, width, height));
            return bitmap;
        }
    }
}
