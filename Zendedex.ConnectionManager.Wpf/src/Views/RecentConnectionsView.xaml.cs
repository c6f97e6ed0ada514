using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Wpf.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    /// <summary>
    /// The recently opened connections, shown as a context tab in the main window's AppTabs; a
    /// double-click or Connect opens the selected one.
    /// </summary>
    [TabPresentation(TabControl = "AppTabs", ContextTab = true, ShowInMainWindow = true, OpenNewTab = false)]
    public partial class RecentConnectionsView : MvxWpfView
    {
        public RecentConnectionsView()
        {
            InitializeComponent();
        }
    }
}
