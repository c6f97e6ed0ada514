/*
 * Borderless full-screen window for an external application session, which moves itself to the
 * monitor under the mouse cursor when it loads. It does not close or minimize itself; its buttons
 * raise OnCloseWindow and OnMinimizeWindow for the owner to handle. The forceClosing flag decides
 * whether a window close also raises OnCloseWindow. The close button clears the flag before
 * raising the event, so a later Close from the owner does not raise it a second time.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Shell;
using Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils;
using static Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils.User32;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    public partial class ExternalAppSessionFullScreenWindow : Window
    {
        /// <summary>
        /// True until the close button is used; while true, closing the window by other means still
        /// notifies subscribers.
        /// </summary>
        private bool forceClosing = true;
        public event EventHandler OnMinimizeWindow;
        public event EventHandler OnCloseWindow;

        public ExternalAppSessionFullScreenWindow()
        {
            InitializeComponent();
            this.Loaded += Window_Loaded;            
        }

        protected override void OnClosing(CancelEventArgs e)
        {            
            if (OnCloseWindow != null)
            {
                if (forceClosing)
                    OnCloseWindow(this, null);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            User32.Win32Point winPoint = new Win32Point();
            this.WindowStyle = WindowStyle.None;
            var chrome = new WindowChrome
            {
                CaptionHeight = 0,
                GlassFrameThickness = new Thickness(4),
                NonClientFrameEdges = NonClientFrameEdges.None,
                ResizeBorderThickness = new Thickness(0)
            };

            WindowChrome.SetWindowChrome(this, chrome);
            // The window is placed only if the cursor position can be read; otherwise it stays
            // where it was and is not maximized.
            if (User32.GetCursorPos(ref winPoint))
            {
                var screen = System.Windows.Forms.Screen.FromPoint(
                    new System.Drawing.Point(winPoint.X, winPoint.Y));
                // WorkingArea is in device pixels. For example, at 150% scaling a left edge of
                // 1920 becomes 1280 after TransformFromDevice, which is the unit that WPF's Left
                // and Top expect.
                var topLeft = new Point(screen.WorkingArea.Left, screen.WorkingArea.Top);
                var source = PresentationSource.FromVisual(this);
                if (source?.CompositionTarget != null)
                    topLeft = source.CompositionTarget.TransformFromDevice.Transform(topLeft);
                this.Left = topLeft.X;
                this.Top = topLeft.Y;
                // Maximizing after setting Left and Top makes the window fill that monitor rather
                // than the primary one.
                this.WindowState = WindowState.Maximized;
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            forceClosing = false;
            if (OnCloseWindow != null)
            {                
                OnCloseWindow(this, null);
            }
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            if (OnMinimizeWindow != null)
            {
                OnMinimizeWindow(this, null);
            }
        }

    }
}
