using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zendedex.ConnectionManager.WinForms
{
    /// <summary>
    /// Hosts the main window of a launched external application: the window is made a borderless
    /// child of this control and kept at the control's size.
    /// </summary>
    public class ExternalAppWfmControl : UserControl
    {
        private const int GWL_STYLE = -16;
        private const int WS_CHILD = 0x40000000;
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WS_CAPTION = 0x00C00000;
        private const int WS_THICKFRAME = 0x00040000;

        private IntPtr childWindow = IntPtr.Zero;

        public ExternalAppWfmControl()
        {
            Name = "ExternalAppWfmControl";
        }

        /// <summary>
        /// Makes the window a child of this control at the given size. Returns the window's previous
        /// parent, IntPtr.Zero when the re-parenting failed.
        /// </summary>
        public IntPtr SetChildWindow(IntPtr handle, double width, double height)
        {
            Width = (int)width;
            Height = (int)height;

            var previousParent = SetParent(handle, Handle);

            var style = GetWindowLong(handle, GWL_STYLE);
            style = (style | WS_CHILD) & ~(WS_POPUP | WS_CAPTION | WS_THICKFRAME);
            SetWindowLong(handle, GWL_STYLE, style);

            childWindow = handle;
            MoveWindow(handle, 0, 0, (int)width, (int)height, true);

            return previousParent;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (childWindow != IntPtr.Zero)
            {
                MoveWindow(childWindow, 0, 0, ClientSize.Width, ClientSize.Height, true);
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);
    }
}
