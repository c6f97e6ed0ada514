/*
 * Code-behind for the active session view, tagged with TabPresentation for the "AppTabs" control
 * in the main window, with OpenNewTab false.
 */
using Zendedex.ConnectionManager.Wpf.Attributes;
using MvvmCross.Platforms.Wpf.Views;

namespace Zendedex.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(TabControl = "AppTabs", ShowInMainWindow = true, OpenNewTab = false)]
    public partial class ActiveSessionView : MvxWpfView
    {
        public ActiveSessionView()
        {
            InitializeComponent();
        }
    }
}
