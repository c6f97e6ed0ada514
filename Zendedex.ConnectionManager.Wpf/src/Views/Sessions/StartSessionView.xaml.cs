/*
 * Code-behind for the start session view, tagged with TabPresentation for "AppTabs" in the main
 * window, with OpenNewTab set true.
 */
using Zendedex.ConnectionManager.Wpf.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using System.Windows.Controls;

namespace Zendedex.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(TabControl = "AppTabs", ShowInMainWindow = true, OpenNewTab = true)]
    public partial class StartSessionView : MvxWpfView
    {
        public StartSessionView()
        {
            InitializeComponent();
        }
    }
}
