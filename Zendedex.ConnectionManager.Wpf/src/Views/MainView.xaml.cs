using System.Windows;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Managers;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    /// <summary>
    /// The main window's content: the navigation pane (grid "Master"), a splitter and the detail pane
    /// (grid "Detail"), filled by the presenter, under a header bar with the menu and the frameless
    /// window's buttons. Closing the program goes through the view model, which asks for confirmation
    /// while sessions run and answers through CloseWindowInteraction.
    /// </summary>
    public partial class MainView : MvxWpfView
    {
        private readonly ModelToViewInteraction<MainView, MainViewModel, CloseWindowRequest> closeWindowInteraction;

        public MainView()
        {
            InitializeComponent();

            closeWindowInteraction = new ModelToViewInteraction<MainView, MainViewModel, CloseWindowRequest>(this, model => model.CloseWindowInteraction, CloseWindowAction);
        }

        /// <summary>
        /// Asks the view model to close the main window; MainWindow cancels its own close and calls this.
        /// </summary>
        public void ExitCommand()
        {
            (DataContext as MainViewModel)?.CloseWindowCommand.Execute(true);
        }

        /// <summary>
        /// The header bar stands in for the frameless window's title bar: a double click maximises or
        /// restores the window, a press drags it.
        /// </summary>
        private void HeaderBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }

            if (e.ClickCount == 2)
            {
                ButtonMaximize_Click(sender, e);
            }
            else
            {
                window.DragMove();
            }
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// MainWindow cancels this close and asks the view model through ExitCommand.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// The view model agreed to close: the process monitor and the watchdog are stopped and the main
        /// window closes for real.
        /// </summary>
        private void CloseWindowAction(CloseWindowRequest request)
        {
            if (!request.IsMainWindow)
            {
                return;
            }

            try
            {
                Mvx.IoCProvider.GetSingleton<IProcessManager>().Stop();
            }
            catch { }

            try
            {
                var task = Mvx.IoCProvider.GetSingleton<IWatchDogManager>().Stop();
            }
            catch { }

            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.ForceClose = false;
                mainWindow.Close();
            }

            Application.Current.Shutdown();
        }
    }
}
