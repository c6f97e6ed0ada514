using System.Windows;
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
    /// (grid "Detail"), filled by the presenter. Closing the program goes through the view model, which
    /// asks for confirmation while sessions run and answers through CloseWindowInteraction.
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
