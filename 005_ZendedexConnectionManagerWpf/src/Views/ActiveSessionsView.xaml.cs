using System.Windows;
using System.Windows.Controls;
using MvvmCross.Platforms.Wpf.Views;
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
    }
}
