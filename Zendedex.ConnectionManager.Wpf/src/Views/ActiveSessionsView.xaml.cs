using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Wpf.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    /// <summary>
    /// Used to view Active Sessions
    /// </summary>
    /// <seealso cref="MvvmCross.Platforms.Wpf.Views.MvxWpfView" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    [TabPresentation(TabControl = "AppTabs", ContextTab = true, ShowInMainWindow = true, OpenNewTab = false)]
    public partial class ActiveSessionsView : MvxWpfView
    {
        /// <summary>
        /// Shown as a context tab in the main window's AppTabs; with OpenNewTab false, a second
        /// request does not add a new tab.
        /// </summary>
        public ActiveSessionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While the tab shows, the screenshots of all its sessions are observed; once hidden, none.
        /// </summary>
        private void MvxWpfView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel is ActiveSessionsViewModel viewModel)
            {
                viewModel.UpdateObservingSessions((bool)e.NewValue ? viewModel.Sessions.Select(s => s.SessionId).ToList() : null);
            }
        }
    }
}
