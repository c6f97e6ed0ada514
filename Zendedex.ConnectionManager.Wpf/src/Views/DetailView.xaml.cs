/*
 * Code-behind for the view that holds the AppTabs control. Once loaded in a MainWindow, it hands
 * AppTabs to that window as its header tabs. It also keeps each tab view model's Selected flag in
 * step with the tab selection. The other handlers turn the mouse wheel into horizontal scrolling
 * and let a double-click on either scroll button jump to that end.
 */
using MvvmCross.Platforms.Wpf.Views;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Utills;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    /// <summary>
    /// Used to show a Tab Control that can be dragged.
    /// </summary>
    /// <seealso cref="MvvmCross.Platforms.Wpf.Views.MvxWpfView" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    /// <seealso cref="System.Windows.Markup.IStyleConnector" />
    [GridPresentation(Grid = "Detail", ShowInMainWindow = true)]
    public partial class DetailView : MvxWpfView
    {
        public DetailView()
        {
            InitializeComponent();

            Loaded += DetailView_Loaded;
        }

        private void DetailView_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a MainWindow host receives the tabs. This runs again on every Loaded event.
            if (Window.GetWindow(this) is MainWindow window) window.SetHeaderTabs(AppTabs);
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // Subtracting Delta scrolls left on wheel up: from offset 200, a Delta of 120 gives
            // 80. Marking the event handled stops the default vertical scroll.
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        private void AppTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added and first removed TabItem are considered. Items that are not
            // TabItems, or whose content's DataContext is not an ITabViewModel, are skipped.
            if ((e.AddedItems?.OfType<TabItem>()?.FirstOrDefault()?.Content as FrameworkElement)?.DataContext is ITabViewModel newTabItem)
                newTabItem.Selected = true;

            if ((e.RemovedItems?.OfType<TabItem>()?.FirstOrDefault()?.Content as FrameworkElement)?.DataContext is ITabViewModel removedTabItem)
                removedTabItem.Selected = false;
        }

        private void PART_LineLeftButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the button inside the template, so the search walks up to the
            // ScrollViewer that contains it.
            var scrollViewer = WpfUtils.VisualUpwardSearch<ScrollViewer>(sender as DependencyObject);
            scrollViewer?.ScrollToLeftEnd();
        }

        private void PART_LineRightButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var scrollViewer = WpfUtils.VisualUpwardSearch<ScrollViewer>(sender as DependencyObject);
            scrollViewer?.ScrollToRightEnd();
        }
    }
}
