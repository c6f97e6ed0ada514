/*
 * A borderless WPF window that hosts session tabs and supports dragging tabs between windows. The
 * window registers with a shared drag manager on construction and unregisters when closed. A Win32
 * hook and a 50 ms polling timer report window moves, drops and cancels to that manager. The
 * static drag helpers let another window mark and fill this tab strip: ProcessDraggingOver sets
 * drop marks on the tab headers, and ProcessDroppingOn moves the source window's tabs to the
 * marked spot. Closing first asks for confirmation when session tabs are open, then closes each
 * tab's session, group or view model.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.Utills;
using Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils;
using Zendedex.ConnectionManager.Wpf.Views.Sessions;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using DataFormats = System.Windows.DataFormats;
using Point = System.Windows.Point;
using TabControl = System.Windows.Controls.TabControl;
using UserControl = System.Windows.Controls.UserControl;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    using WinForms = System.Windows.Forms;

    /// <summary>
    /// Interaction logic for TabWindow.xaml
    /// </summary>
    public partial class TabWindow : Window, ITabWindow
    {
        /// <summary>
        /// Used both as the WindowChrome resize border and as padding on each side of the maximum
        /// size; for a 1920x1040 working area, MaxWidth becomes 1928 and MaxHeight 1048.
        /// </summary>
        private const int ChromeBorderThickness = 4;

        /// <summary>
        /// Win32 non-client left-button-down message; DragMoveTab posts it to start the system move
        /// loop.
        /// </summary>
        private const uint WmNcLButtonDown = 0x00A1;

        /// <summary>
        /// Hit-test code for the caption, sent with the message above so Windows treats the press
        /// as a title-bar drag.
        /// </summary>
        private const int HtCaption = 2;

        /// <summary>
        /// Force close after confirm.
        /// </summary>
        private bool forceClose = true;


        /// <summary>
        /// Shared singleton that coordinates drags across all registered tab windows; each window
        /// registers itself in the constructor.
        /// </summary>
        private IDragWindowManager dragWindowManager;
        private readonly ISessionManager sessionManager;
        private readonly ISecretGroupManager secretGroupManager;
        private readonly DispatcherTimer dragMovingTimer;
        protected readonly IMvxNavigationService navigationService;
        protected readonly ILocalization localization;
        /// <summary>
        /// Set by Show(bool); it makes Loaded start a drag and keeps Activated from moving focus
        /// until OnDraggingEnded clears it.
        /// </summary>
        private bool draggedOnLoad;
        /// <summary>
        /// One-shot debounce for tab-area resizes: each size change restarts the 300 ms wait, so
        /// session controls are resized only after the changes stop.
        /// </summary>
        private DispatcherTimer resizeTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 300), IsEnabled = false };

        /// <summary>
        /// Resolves its services from the MvvmCross IoC container, so the container must be set up
        /// before any TabWindow is created.
        /// </summary>
        public TabWindow()
        {
            this.InitializeComponent();
            this.dragWindowManager = Mvx.IoCProvider.GetSingleton<IDragWindowManager>();
            this.sessionManager = Mvx.IoCProvider.GetSingleton<ISessionManager>();
            this.secretGroupManager = Mvx.IoCProvider.GetSingleton<ISecretGroupManager>();
            this.navigationService = Mvx.IoCProvider.GetSingleton<IMvxNavigationService>();
            this.localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
            Activated += this.TabWindow_Activated;
            LocationChanged += this.TabWindow_LocationChanged;
            this.StateChanged += this.TabWindow_StateChanged;
            SourceInitialized += this.TabWindow_SourceInitialized;
            Loaded += this.TabWindow_Loaded;

            // This timer runs for the whole life of the window but does nothing unless IsMoving is
            // true; OnClosed stops it.
            this.dragMovingTimer = new DispatcherTimer();
            this.dragMovingTimer.Interval = TimeSpan.FromMilliseconds(50);
            this.dragMovingTimer.Tick += this.TabWindow_MovingTimer;
            this.dragMovingTimer.Start();

            this.resizeTimer.Tick += this._resizeTimer_Tick;
            this.dragWindowManager.Register(this);
        }


        public HwndSource Source { get; set; }

        public bool IsMoving { get; set; }

        public TabControl TabControl => this.headerTabs;

        public ItemCollection TabItems => this.headerTabs.Items;

        public bool IsGroupWindow { get; set; }

        /// <summary>
        /// Replaces the standard frame with WindowChrome once loaded. CaptionHeight 0 means no
        /// built-in caption, so dragging and maximizing come from the header grid handlers.
        /// </summary>
        private void TabWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowStyle = WindowStyle.None;
            var windowChrome = new WindowChrome()
            {
                CaptionHeight = 0,
                GlassFrameThickness = new Thickness(1),
                NonClientFrameEdges = NonClientFrameEdges.None,
                ResizeBorderThickness = new Thickness(ChromeBorderThickness),
            };
            WindowChrome.SetWindowChrome(this, windowChrome);

            var isActivate = this.Activate();

            //dragging outside window content area
            if (this.draggedOnLoad)
            {
                this.DragMoveTab();
            }
        }

        /// <summary>
        /// The hook can only be added after the native handle exists. OnClosed removes it through
        /// Source, so it relies on this handler having run.
        /// </summary>
        private void TabWindow_SourceInitialized(object sender, EventArgs e)
        {
            this.Source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            this.Source.AddHook(this.WndProc);
        }

        private void FocusTabContentView()
        {
            var tab = this.headerTabs.SelectedItem as TabItem;
            if (tab?.Content is IMvxSessionView view)
            {
                view.FocusSessionControl();
            }
        }

        /// <summary>
        /// Focus goes to the session only for an ordinary activation, not while the window is being
        /// dragged or has just been torn off.
        /// </summary>
        private void TabWindow_Activated(object sender, EventArgs e)
        {
            if (!this.draggedOnLoad)
            {
                if (!this.IsMoving)
                {
                    this.FocusTabContentView();
                }
            }
        }

        /// <summary>
        /// Swaps the maximize and restore buttons. When minimized, both are hidden.
        /// </summary>
        private void TabWindow_StateChanged(object sender, EventArgs e)
        {
            buttonMaximize.Visibility = WindowState == WindowState.Normal ? Visibility.Visible : Visibility.Hidden;
            buttonMinimize.Visibility = WindowState == WindowState.Maximized ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Polls the global mouse state because the drag can continue outside this window. While
        /// the left button is held, each tick reports the screen position. When it is released, the
        /// drop is reported once and IsMoving is cleared, so later ticks do nothing.
        /// </summary>
        private void TabWindow_MovingTimer(object sender, EventArgs e)
        {
            if (this.IsMoving)
            {
                var button = WinForms.Control.MouseButtons;
                var mousePosition = WinForms.Control.MousePosition;
                if ((button & WinForms.MouseButtons.Left) != 0)
                {
                    this.dragWindowManager.DragMoving(this, new Point(mousePosition.X, mousePosition.Y));
                }
                else
                {
                    this.IsMoving = false;
                    this.dragWindowManager.DragDrop(this, new Point(mousePosition.X, mousePosition.Y));
                }
            }
        }

        /// <summary>
        /// Keeps a maximized window within the working area of the screen that holds its top-left
        /// corner, plus the chrome border on both sides.
        /// </summary>
        private void TabWindow_LocationChanged(object sender, EventArgs e)
        {
            var screen = WinForms.Screen.FromPoint(new System.Drawing.Point((int)Left, (int)Top));
            MaxHeight = screen.WorkingArea.Height + (ChromeBorderThickness * 2);
            MaxWidth = screen.WorkingArea.Width + (ChromeBorderThickness * 2);
        }

        /// <summary>
        /// OnClosing cannot wait for the async dialog, so the close is cancelled at once and
        /// repeated after the dialog is confirmed. The forceClose path is taken whenever the
        /// window is closed other than through the close button.
        /// </summary>
        protected override async void OnClosing(CancelEventArgs e)
        {
            // With no tabs, or once forceClose is false, no confirmation is asked and the close
            // goes ahead.
            if (this.forceClose && this.headerTabs?.Items?.Count > 0)
            {
                e.Cancel = true;
                base.OnClosing(e);
                // Yielding lets OnClosing return with Cancel already set before the dialog is
                // shown. If the user declines, the window simply stays open.
                await Task.Yield();
                if (!await this.ConfirmCloseWindow())
                {
                    return;
                }

                this.TryCloseTabs();
                // Clearing the flag before Close makes the second OnClosing call take the plain
                // path below instead of asking again.
                this.forceClose = false;
                this.Close();
                return;
            }


            // Any drag still in progress is cancelled with the drag manager before the window goes
            // away.
            var mousePosition = WinForms.Control.MousePosition;
            this.IsMoving = false;
            this.dragWindowManager.DragCancel(this, new Point(mousePosition.X, mousePosition.Y));

            base.OnClosing(e);
        }

        /// <summary>
        /// Undoes what the constructor and SourceInitialized set up, so the drag manager no longer
        /// polls or targets this window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            this.Source.RemoveHook(this.WndProc);
            this.Source.Dispose();
            this.dragMovingTimer.Stop();
            this.dragWindowManager.Unregister(this);
            base.OnClosed(e);
        }

        /// <summary>
        /// The title comes from the first tab when its view holds an ITabViewModel, whichever tab
        /// is selected. Otherwise it comes from the selected session's non-blank text. When the
        /// last tab is removed, the window closes.
        /// </summary>
        private void HeaderTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tab = this.headerTabs.SelectedItem as TabItem;

            if (this.headerTabs.Items.Count > 0
                && (this.headerTabs.Items[0] as TabItem).Content is MvxWpfView mvxView
                && mvxView.DataContext is ITabViewModel tabViewModel)
            {
                Title = tabViewModel.Text;
                this.tbHeader.Text = Title;
                // The handler is removed before it is added, so repeated selection changes leave
                // only one subscription on the group view.
                if (mvxView is SshGroupView)
                {
                    (mvxView as SshGroupView).OnTitleChanhed -= TitleChangedHandler;
                    (mvxView as SshGroupView).OnTitleChanhed += TitleChangedHandler;
                }
            }
            else if (tab?.Content is MvxWpfView mvView)
            {
                if (!string.IsNullOrWhiteSpace((mvView.DataContext as ISessionViewModel)?.Text))
                {
                    Title = (mvView.DataContext as ISessionViewModel)?.Text;
                    this.tbHeader.Text = Title;
                }
            }
            else if (this.headerTabs.Items.Count == 0)
            {
                this.Close();
            }

            // Set focus to content if selection changed by user
            if (IsActive && !this.headerTabs.IsDetachingTab)
            {
                this.FocusTabContentView();
            }

            // Only the first added and the first removed item have their Selected flag updated.
            tab = e.AddedItems?.OfType<TabItem>().FirstOrDefault();
            if (((tab?.Content as FrameworkElement)?.DataContext) is ITabViewModel activeModel)
            {
                activeModel.Selected = true;
            }

            tab = e.RemovedItems?.OfType<TabItem>().FirstOrDefault();
            if (((tab?.Content as FrameworkElement)?.DataContext) is ITabViewModel activatedModel)
            {
                activatedModel.Selected = false;
            }
        }


        /// <summary>
        /// Title updates from a group view apply only while the first tab still holds an
        /// ITabViewModel.
        /// </summary>
        private void TitleChangedHandler(object sender, string name)
        {
            if (this.headerTabs.Items.Count > 0)
            {
                var mvxView = (this.headerTabs.Items[0] as TabItem)?.Content as MvxWpfView;
                if (mvxView != null)
                {
                    if (mvxView.DataContext is ITabViewModel)
                    {
                        Title = name;
                        this.tbHeader.Text = name;
                    }
                }
            }
        }
        #region TabHeader Handlers

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling of the tab strip. A delta of +120
        /// moves the view 120 units left. Marking the event handled stops outer controls from
        /// scrolling as well.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// A double-click on a tab-strip arrow jumps all the way to that end, using the
        /// ScrollViewer found above the button.
        /// </summary>
        private void PART_LineLeftButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var scrollViewer = WpfUtils.VisualUpwardSearch<ScrollViewer>(sender as DependencyObject);
            scrollViewer?.ScrollToLeftEnd();
        }

        private void PART_LineRightButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var scrollViewer = WpfUtils.VisualUpwardSearch<ScrollViewer>(sender as DependencyObject);
            scrollViewer?.ScrollToRightEnd();
        }

        #endregion


        #region Titlebar Control

        /// <summary>
        /// A double-click toggles between Normal and Maximized and leaves a minimized window as it
        /// is. A single click starts DragMove, which runs the system move loop; that raises
        /// WM_ENTERSIZEMOVE, so header drags also reach the drag manager.
        /// </summary>
        private void GridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                WindowState = WindowState == WindowState.Normal ? WindowState.Maximized
                    : WindowState == WindowState.Maximized ? WindowState.Normal : WindowState;
            }
            else if (e.ClickCount == 1)
            {
                DragMove();
            }
        }

        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// The close button goes through confirmation. Other ways of closing reach OnClosing with
        /// forceClose still set.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.TryCloseWindow();
        }

        #endregion

        #region ITabWindow implementation

        /// <summary>
        /// Copies DataContext and Tag, and builds a new header control bound to the old header's
        /// DataContext. The view is moved rather than shared: the old tab's Content is cleared
        /// before it is reassigned, because a WPF element can have only one parent. Content that is
        /// not an MvxWpfView is not carried over, so the new tab is left empty.
        /// </summary>
        public static TabItem CreateTabItem(TabItem tabItem)
        {
            if (tabItem.Content == null)
            {
                throw new Exception(@"Tab content must be not null to create new tab.");
            }

            var result = new TabItem();

            result.DataContext = tabItem.DataContext;
            result.Header = new TabHeaderControl
            {
                DataContext = (tabItem.Header as UserControl)?.DataContext,
            };
            result.Tag = tabItem.Tag;

            if (tabItem.Content is MvxWpfView mvxWpfView)
            {
                tabItem.Content = null;
                result.Content = mvxWpfView;
            }

            return result;
        }


        /// <summary>
        /// Returns the window without showing it; callers show it through Show(bool).
        /// </summary>
        public static TabWindow CreateTabWindow(double left, double top, double width, double height, TabItem tabItem, bool isCenterPlacement = false, bool isGroupWindow = false)
        {
            var window = new TabWindow();
            window.headerTabs.Items.Add(CreateTabItem(tabItem));

            window.Left = left;
            window.Top = top;
            window.Width = width;
            window.Height = height;
            window.WindowStartupLocation = isCenterPlacement ? WindowStartupLocation.CenterScreen : WindowStartupLocation.Manual;
            window.IsGroupWindow = isGroupWindow;
            return window;
        }

        /// <summary>
        /// The flag must be set before Show, because Loaded and Activated read it during showing.
        /// </summary>
        public void Show(bool dragged)
        {
            this.draggedOnLoad = dragged;
            this.Show();
        }

        /// <summary>
        /// Converts the screen point into the header panel's coordinates and tests it against the
        /// panel's own bounds.
        /// </summary>
        public bool IsDraggingOverTabZone(Point mousePosition)
        {
            var absPosition = this.headerTabs.HeaderPanel.PointFromScreen(mousePosition);
            var tabPanelRect = new Rect(0, 0, this.headerTabs.HeaderPanel.ActualWidth, this.headerTabs.HeaderPanel.ActualHeight);
            return tabPanelRect.Contains(absPosition);
        }

        public bool ProcessDraggingOver(Point mousePosition)
        {
            return ProcessDraggingOver(this.headerTabs, mousePosition);
        }

        /// <summary>
        /// Sets DragArea, switches to DropArea when the pointer is over the tab panel, and then
        /// marks headers. With three tabs and the pointer over tab 1 (a session tab), tab 1 gets
        /// DropBefore and the others None. With the pointer past the last tab, or over a
        /// non-session tab, the last tab gets DropAfter. Returns true only inside the panel.
        /// Outside it, the marks are cleared and false is returned.
        /// </summary>
        public static bool ProcessDraggingOver(DragSupportTabControl tabControl, Point mousePosition)
        {
            if (tabControl == null)
            {
                throw new ArgumentNullException(nameof(tabControl));
            }

            tabControl.DragEffect = TabHeaderEffects.DragArea;

            var tabPanel = WpfUtils.FindVisualChild<TabPanel>(tabControl);
            if (tabPanel != null)
            {
                var absPosition = tabPanel.PointFromScreen(mousePosition);
                var tabPanelRect = new Rect(0, 0, tabPanel.ActualWidth, tabPanel.ActualHeight);
                if (tabPanelRect.Contains(absPosition))
                {
                    tabControl.DragEffect = TabHeaderEffects.DropArea;
                    var isInsertIndexFound = false;
                    for (var i = 0; i < tabControl.Items.Count; i++)
                    {
                        var ti = tabControl.Items[i] as TabItem;
                        var content = ti?.Content as MvxWpfView;
                        var th = ti?.Header as TabHeaderControl;

                        if (ti != null && content != null && th != null)
                        {
                            var pos = tabPanel.TranslatePoint(absPosition, th);
                            tabPanelRect = GetTabZoneBounds(th);
                            if (tabPanelRect.Contains(pos) && content.DataContext is ISessionViewModel)
                            {
                                th.DropEffect = TabHeaderDropEffects.DropBefore;
                                isInsertIndexFound = true;
                            }
                            else
                            {
                                th.DropEffect = TabHeaderDropEffects.None;
                            }

                            // DropAfter on the last header covers pointers that are over no
                            // session header; it overrides that header's None.
                            if (i == tabControl.Items.Count - 1 && !isInsertIndexFound)
                            {
                                th.DropEffect = TabHeaderDropEffects.DropAfter;
                            }
                        }
                    }

                    return true;
                }

                ProcessDroppingOver(tabControl, mousePosition);
            }

            return false;
        }

        /// <summary>
        /// A group window accepts a drop only when every dragged tab holds an SSH session view
        /// model; an empty tab list passes this check. Each such session is first added to the
        /// group of this window's first tab. The tabs are then inserted without changing the
        /// selection.
        /// </summary>
        public bool ProcessDroppingOn(ITabWindow window, Point mousePosition)
        {
            if (this.IsGroupWindow)
            {
                var dragTabItems = window.TabControl.Items.OfType<TabItem>().ToList();

                var allSessions = dragTabItems.All(i =>
                {
                    var x = (i.Content as MvxWpfView)?.DataContext;
                    return x is ISshSessionViewModel;
                });
                if (allSessions)
                {
                    var group = this.headerTabs.Items[0] as TabItem;
                    ISecretGroupViewModel groupViewModel =
                        (group?.Content as MvxWpfView)?.DataContext as ISecretGroupViewModel;
                    dragTabItems.ForEach(i => secretGroupManager.AddSessionToGroup(groupViewModel?.Group?.Id,
                        ((i.Content as MvxWpfView)?.DataContext as ISessionViewModel)?.SessionId));

                    return ProcessDroppingOn(this.headerTabs, window, mousePosition, false);
                }

                return false;
            }
            return ProcessDroppingOn(this.headerTabs, window, mousePosition);
        }

        /// <summary>
        /// Uses the marks left by ProcessDraggingOver: the first marked header sets the insert
        /// index, i for DropBefore and i+1 for DropAfter. A DropAfter mark at i=2 inserts the
        /// source tabs at 3, 4 and so on, in their original order. The source window is hidden,
        /// emptied through CreateTabItem and closed. Returns true whenever the pointer is over the
        /// panel, even if no mark was found and nothing moved; returns false if window is not a
        /// TabWindow.
        /// </summary>
        public static bool ProcessDroppingOn(DragSupportTabControl tabControl, ITabWindow window, Point mousePosition,
            bool selectNewTab = true)
        {
            if (tabControl == null)
                throw new ArgumentNullException(nameof(tabControl));
            if (window == null)
                throw new ArgumentNullException(nameof(window));

            var sourceWindow = window as TabWindow;
            tabControl.DragEffect = TabHeaderEffects.None;

            var tabPanel = WpfUtils.FindVisualChild<TabPanel>(tabControl);
            if (tabPanel != null && sourceWindow != null)
            {
                var absPosition = tabPanel.PointFromScreen(mousePosition);
                var tabPanelRect = new Rect(0, 0, tabPanel.ActualWidth, tabPanel.ActualHeight);
                if (tabPanelRect.Contains(absPosition))
                {
                    var insertIndex = 0;
                    for (var i = 0; i < tabControl.Items.Count; i++)
                    {
                        var ti = tabControl.Items[i] as TabItem;
                        var thc = ti?.Header as TabHeaderControl;
                        var dropEffect = thc?.DropEffect ?? TabHeaderDropEffects.None;
                        if (ti != null)
                        {
                            if (ti.Content != null && thc != null && dropEffect != TabHeaderDropEffects.None)
                            {
                                sourceWindow.Hide();
                                thc.DropEffect = TabHeaderDropEffects.None;

                                insertIndex = i + (dropEffect == TabHeaderDropEffects.DropBefore ? 0 : 1);

                                for (var j = 0; j < sourceWindow.headerTabs.Items.Count; j++)
                                {
                                    var sti = sourceWindow.headerTabs.Items[j] as TabItem;
                                    if (sti != null)
                                    {
                                        ti = CreateTabItem(sti);
                                        tabControl.Items.Insert(insertIndex + j, ti);

                                        // With selectNewTab, the moved tab keeps its selection
                                        // state from the source window; otherwise it is left
                                        // unselected.
                                        ti.IsSelected = selectNewTab ? sti.IsSelected : false;
                                    }
                                }

                                sourceWindow.Close();

                                break;
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        // Processes the situation when some drag & drop is occurred over this drop area.
        public void ProcessDroppingOver(Point mousePosition)
        {
            ProcessDroppingOver(this.headerTabs, mousePosition);
        }

        /// <summary>
        /// Clears the drop marks on every header, for example when the pointer leaves the tab
        /// panel.
        /// </summary>
        public static void ProcessDroppingOver(DragSupportTabControl tabControl, Point mousePosition)
        {
            if (tabControl == null)
                throw new ArgumentNullException(nameof(tabControl));

            foreach (TabItem ti in tabControl.Items)
            {
                var th = ti?.Header as TabHeaderControl;
                if (th != null)
                {
                    th.DropEffect = TabHeaderDropEffects.None;
                }
            }
        }

        public void ProcessDroppingAfter()
        {
            this.FocusTabContentView();
        }

        /// <summary>
        /// A torn-off window that was not dropped into another window becomes an ordinary window.
        /// Clearing the flag lets Activated focus content again. A window that was dropped keeps
        /// the flag.
        /// </summary>
        public void OnDraggingEnded(bool dropped, Point mousePosition)
        {
            if (draggedOnLoad)
            {
                if (!dropped)
                {
                    draggedOnLoad = false;

                    // Process Tab Window contents if it wasn't dropped into another docking area
                    FocusTabContentView();
                }
            }
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Only observes the system move loop and never handles a message; returning zero with
        /// handled false keeps default processing. The end of any move, including a resize, is
        /// reported as a drop.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == User32.WM_ENTERSIZEMOVE)
            {
                this.IsMoving = true;
            }
            else if (msg == User32.WM_EXITSIZEMOVE)
            {
                this.IsMoving = false;
                var mousePosition = WinForms.Control.MousePosition;
                this.dragWindowManager.DragDrop(this, new Point(mousePosition.X, mousePosition.Y));
            }

            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Places the window so the centre of its first tab sits under the cursor, then starts a
        /// system move while the button is still down. The cursor position is in device pixels, so
        /// it is divided by the DPI scale. At 150% (M11 = 1.5), cursor x = 1500 px gives 1000 DIP,
        /// and a tab centre 80 DIP from the window's left edge gives Left = 920.
        /// </summary>
        private void DragMoveTab()
        {
            var tab = this.headerTabs.Items.OfType<TabItem>().FirstOrDefault();
            if (tab != null)
            {
                var source = PresentationSource.FromVisual(this);
                var compositionTarget = source.CompositionTarget;

                var mousePosition = WinForms.Control.MousePosition;
                var offset = tab.TranslatePoint(
                    new Point(tab.ActualWidth * 0.5, tab.ActualHeight * 0.5), this);
                offset.X = mousePosition.X / compositionTarget.TransformToDevice.M11 - offset.X;
                offset.Y = mousePosition.Y / compositionTarget.TransformToDevice.M22 - offset.Y;

                this.Left = offset.X;
                this.Top = offset.Y;

                var cursor = Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);

                // IsMoving is set before posting, so the polling timer tracks the drag from the
                // first tick.
                this.IsMoving = true;
                var lParam = new IntPtr(User32.MAKELPARAM((int)offset.X, (int)offset.Y));
                User32.PostMessage(this.Source.Handle, WmNcLButtonDown, new IntPtr(HtCaption), lParam);
            }
        }

        /// <summary>
        /// The tab's hit zone excludes the right border element and its horizontal margins. A
        /// 150-wide header with a 6-wide border and margins of 2 and 2 gives a zone 140 wide.
        /// </summary>
        private static Rect GetTabZoneBounds(TabHeaderControl tabHeader)
        {
            var tabRect = new Rect(0, 0, tabHeader.ActualWidth, tabHeader.ActualHeight);
            tabRect.Width -=
                tabHeader.shift_rightBorder.ActualWidth +
                tabHeader.shift_rightBorder.Margin.Left +
                tabHeader.shift_rightBorder.Margin.Right;
            return tabRect;
        }


        /// <summary>
        /// Asks only when some tab holds an ISessionViewModel; otherwise it returns true at once.
        /// The message key depends on whether any tab is an external-app session. The dialog's Tag
        /// comes from the first tab's view model. Callers treat true as permission to close.
        /// </summary>
        private async Task<bool> ConfirmCloseWindow()
        {
            if (this.headerTabs.Items.Count > 0)
            {
                var tabs = this.headerTabs.Items.OfType<TabItem>().ToList().Select(t => WpfUtils.GetTabViewModel(t)).ToList();

                if (tabs.OfType<ISessionViewModel>().Any())
                {
                    bool withChildren = tabs.OfType<SecretServerExternalAppSessionViewModel>().Any();
                    var sessionTag = tabs.FirstOrDefault().Tag;

                    var selectedRequest = new ConfirmationRequest(withChildren ? "Are_you_sure_you_want_to_close_all_windows_" :
                        "Are_you_sure_you_want_to_close_this_window_")
                    {
                        Tag = sessionTag
                    };
                    
                    var response =
                        await this.navigationService.Navigate<NotifyDialogViewModel, NotificationRequest,
                            NotificationResponse>(selectedRequest);

                    return (bool)response;
                }
            }

            return true;
        }

        /// <summary>
        /// Iterates over a copy of the items, so changes to the tab collection during the awaits do
        /// not disturb the loop. Sessions close through the session manager, groups through the
        /// group manager, and anything else through its view model. Each tab's exceptions are
        /// swallowed so the remaining tabs still close.
        /// </summary>
        private async void TryCloseTabs()
        {
            foreach (var item in this.headerTabs.Items.OfType<TabItem>().ToList())
            {
                try
                {
                    var viewModel = WpfUtils.GetTabViewModel(item);
                    if (viewModel is ISessionViewModel session)
                    {
                        await this.sessionManager.CloseSession(session.SessionId);
                    }
                    else
                    {
                        if (viewModel is ISecretGroupViewModel groupViewModel)
                        {
                            await this.secretGroupManager.CloseGroup(groupViewModel.Group.Id);
                        }
                        else
                        {
                            viewModel?.Close();
                        }
                        
                    }

                    if (item.Content is SshGroupView view)
                    {
                        view.OnTitleChanhed -= this.TitleChangedHandler;
                    }

                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// forceClose is cleared before Close, so OnClosing does not ask a second time.
        /// </summary>
        private async void TryCloseWindow()
        {
            if (await this.ConfirmCloseWindow())
            {
                this.TryCloseTabs();
                this.forceClose = false;
                this.Close();
            }
        }


        /// <summary>
        /// Enabling and then stopping and starting the timer restarts the 300 ms wait on every size
        /// change.
        /// </summary>
        private void headerTabs_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.resizeTimer.IsEnabled = true;
            this.resizeTimer.Stop();
            this.resizeTimer.Start();
        }

        /// <summary>
        /// Runs once per burst of resizes: it disables itself, then tells each SSH session view to
        /// fit its control to the new tab area.
        /// </summary>
        private void _resizeTimer_Tick(object sender, EventArgs e)
        {
            this.resizeTimer.IsEnabled = false;
            foreach (TabItem tabItem in this.headerTabs.Items)
            {
                var content = tabItem.Content as MvxWpfView;
                if (content != null)
                {
                    var ssv = content as SshSessionView;
                    var sssv = content as SecretServerSshSessionView;
                    ssv?.UpdateSizeSessionControl(this.headerTabs);
                    sssv?.UpdateSizeSessionControl(this.headerTabs);
                }
            }
        }

        #endregion
    }
}
