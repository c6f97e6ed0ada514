/*
 * Hosts a borderless tab window that takes part in dragging tabs between windows and keeps
 * keyboard focus on the session shown in the selected tab. The constructor registers the window
 * with the shared drag manager and exposes the ITabWindow drag and drop methods, which all act on
 * the header tab control. That control is null until DetailView passes it in through
 * SetHeaderTabs, and until then focusing does nothing. While ForceClose is set, closing the window
 * runs the main view's exit command and cancels the close instead. OnClosed releases the window
 * handle source and unregisters the window from the drag manager.
 */
using System.Windows;
using System.Windows.Interop;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.UserControls;
using Zendedex.ConnectionManager.Wpf.Utills;
using Zendedex.ConnectionManager.Wpf.Views;

namespace Zendedex.ConnectionManager.Wpf
{
    public partial class MainWindow : MvxWindow, ITabWindow
    {
        #region variables
        private IDragWindowManager dragWindowManager;
        readonly IMvxLog log;
        private DragSupportTabControl headerTabs;
        #endregion

        #region constructors
        public MainWindow()
        {
            InitializeComponent();

            // The drag manager is a shared singleton, so the Register here and the Unregister in
            // OnClosed must stay paired.
            dragWindowManager = Mvx.IoCProvider.GetSingleton<IDragWindowManager>();
            var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
            log = logProvider.GetLogFor<MainWindow>();

            Activated += MainWindow_Activated;
            SourceInitialized += MainWindow_SourceInitialized;
            Loaded += MainWindow_Loaded;


            IsGroupWindow = false;

            dragWindowManager.Register(this);

            // With ForceClose left true, OnClosing turns every close into the main view's exit
            // path.
            ForceClose = true;
        }
        #endregion

        #region properties
        /// <summary>
        /// Stays null until SourceInitialized fires, and is disposed in OnClosed.
        /// </summary>
        public HwndSource Source { get; private set; }

        public System.Windows.Controls.TabControl TabControl
        {
            get
            {
                return this.headerTabs;
            }
        }

        public bool IsGroupWindow
        {
            get; set;
        }

        public bool ForceClose
        {
            get;
            set;
        }
        #endregion

        #region events
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // CaptionHeight 0 leaves no system caption area to drag by. ResizeBorderThickness 4
            // keeps a 4-pixel resize edge even though WindowStyle is None.
            WindowStyle = WindowStyle.None;
            var chrome = new System.Windows.Shell.WindowChrome();
            chrome.CaptionHeight = 0;
            chrome.GlassFrameThickness = new Thickness(1);
            chrome.NonClientFrameEdges = System.Windows.Shell.NonClientFrameEdges.None;
            chrome.ResizeBorderThickness = new Thickness(4);
            System.Windows.Shell.WindowChrome.SetWindowChrome(this, chrome);
        }

        void MainWindow_Activated(object sender, System.EventArgs e)
        {
            FocusTabContentView();
        }

        void MainWindow_SourceInitialized(object sender, System.EventArgs e)
        {
            Source = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        }

        void HeaderTabs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Moves focus only in the active window, only once header tabs exist, and not while a
            // tab is being detached.
            if (!IsActive || headerTabs == null || headerTabs.IsDetachingTab)
                return;

            FocusTabContentView();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (ForceClose)
            {
                // Searches the application's main window by element name, not this window. If the
                // view is not found, the close goes ahead normally.
                var mainView = WpfUtils.FindChild<MainView>(Application.Current.MainWindow, "MainViewControl");
                if (mainView != null)
                {
                    mainView.ExitCommand();

                    //do not close, cancel and exit from the view instead
                    e.Cancel = true;
                }
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            try
            {
                // Source is null if SourceInitialized never ran. Errors from dispose or unregister
                // are swallowed so that base.OnClosed still runs.
                Source?.Dispose();

                dragWindowManager?.Unregister(this);
            }
            catch
            {
                // ignored
            }

            base.OnClosed(e);
        }
        #endregion

        #region public helpers
        public void SetHeaderTabs(DragSupportTabControl tabControl)
        {
            // A null control throws at once, before any handler is attached.
            this.headerTabs = tabControl ?? throw new System.ArgumentNullException(nameof(tabControl));
            tabControl.SelectionChanged += HeaderTabs_SelectionChanged;
        }
        public bool IsDraggingOverTabZone(Point mousePosition)
        {
            var tabPanel = WpfUtils.FindVisualChild<System.Windows.Controls.Primitives.TabPanel>(this.headerTabs);
            if (tabPanel != null)
            {
                // Maps the screen point into tab panel coordinates and tests it against the
                // panel's own bounds. For example, on a 300x30 panel the mapped point (120,10) is
                // inside and (120,40) is outside.
                var mpos = tabPanel.PointFromScreen(mousePosition);
                var hitTestRect = new Rect(0, 0, tabPanel.ActualWidth, tabPanel.ActualHeight);
                return hitTestRect.Contains(mpos);
            }
            return false;
        }

        public bool ProcessDraggingOver(Point mousePosition)
        {
            return TabWindow.ProcessDraggingOver(this.headerTabs, mousePosition);
        }
        public bool ProcessDroppingOn(ITabWindow window, Point mousePosition)
        {
            return TabWindow.ProcessDroppingOn(this.headerTabs, window, mousePosition, true);
        }

        public void ProcessDroppingOver(Point mousePosition)
        {
            TabWindow.ProcessDroppingOver(this.headerTabs, mousePosition);
        }

        public void ProcessDroppingAfter()
        {
            FocusTabContentView();
        }

        public void OnDraggingEnded(bool dropped, Point mousePosition)
        {
        }

        private void FocusTabContentView()
        {
            // Does nothing unless the selected item is a TabItem whose content is an
            // IMvxSessionView.
            if (headerTabs?.SelectedItem is System.Windows.Controls.TabItem item &&
                item.Content is IMvxSessionView view)
                view.FocusSessionControl();
        }
        #endregion
    }
}
