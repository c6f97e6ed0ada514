/*
 * Borderless window used to show an SSH session full screen. The constructor stores the title, and
 * the Loaded handler does the rest: it strips the normal chrome, moves the window to the working
 * area of the monitor under the mouse cursor, maximizes it there and shows the title. The window
 * does not minimize itself; its minimize button only raises OnMinimizeWindow. OnCloseWindow is
 * raised from OnClosing, so closing by the button or any other way notifies listeners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    public partial class SshSessionFullScreenWindow : Window
    {
        public event EventHandler OnMinimizeWindow;
        public event EventHandler OnCloseWindow;

        private string title = string.Empty;
        private bool forceClosing = true;

        public SshSessionFullScreenWindow(string title)
        {
            //set looks and feel
            InitializeComponent();

            this.title = title;

            // Layout and the title are applied in Loaded rather than here because
            // PresentationSource, needed for the DPI conversion, exists only once the window is
            // shown.
            Loaded += Window_Loaded;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // This is raised with null args before base.OnClosing fires the Closing event, so
            // subscribers are told even if a Closing handler later cancels the close.
            OnCloseWindow?.Invoke(this, null);
            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            User32.Win32Point workingArea = new User32.Win32Point();

            WindowStyle = WindowStyle.None;
            WindowChrome backupChrome = new WindowChrome();
            // A caption height of 0 and a resize border of 0 leave no frame area for dragging or
            // resizing the window.
            backupChrome.CaptionHeight = 0;
            backupChrome.GlassFrameThickness = new Thickness(4);
            backupChrome.NonClientFrameEdges = NonClientFrameEdges.None;
            backupChrome.ResizeBorderThickness = new Thickness(0);
            WindowChrome.SetWindowChrome(this, backupChrome);

            //get coordinates of cursor and set workspace to full screen
            if (User32.GetCursorPos(ref workingArea))
            {
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(workingArea.X, workingArea.Y));

                // Screen reports device pixels, but Left and Top are in WPF units. At 150%
                // scaling, for example, a working area starting at x 1920 becomes 1280.
                var topLeft = new Point(screen.WorkingArea.Left, screen.WorkingArea.Top);
                var source = PresentationSource.FromVisual(this);
                if (source?.CompositionTarget != null)
                    topLeft = source.CompositionTarget.TransformFromDevice.Transform(topLeft);
                Left = topLeft.X;
                Top = topLeft.Y;
                // The window is maximized after being moved, so it maximizes on the monitor it now
                // sits on.
                WindowState = WindowState.Maximized;
            }

            Title = title;
            tbTitle.Text = title;
        }

        private void ButtonClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonMinimize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The window stays as it is; whoever subscribes decides what minimizing means.
            OnMinimizeWindow?.Invoke(this, null);
        }
    }
}
