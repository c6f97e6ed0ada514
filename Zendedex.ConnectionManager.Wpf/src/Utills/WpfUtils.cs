using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zendedex.ConnectionManager.Core.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    /// <summary>
    /// Visual-tree helpers shared by the views.
    /// </summary>
    public static class WpfUtils
    {
        /// <summary>
        /// The first descendant of type T, depth first; null when there is none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    return found;
                }

                var descendant = FindVisualChild<T>(child);
                if (descendant != null)
                {
                    return descendant;
                }
            }

            return null;
        }

        /// <summary>
        /// The first descendant of type T whose Name is childName, or of type T at all when no name is
        /// given; null when there is none.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                {
                    if (string.IsNullOrEmpty(childName))
                    {
                        return typedChild;
                    }

                    if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName)
                    {
                        return typedChild;
                    }
                }

                var descendant = FindChild<T>(child, childName);
                if (descendant != null)
                {
                    return descendant;
                }
            }

            return null;
        }

        /// <summary>
        /// The element itself or its nearest ancestor of type T, following the visual tree and, where
        /// that ends (content elements), the logical tree.
        /// </summary>
        public static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            while (source != null && !(source is T))
            {
                DependencyObject parent = null;
                if (source is Visual || source is System.Windows.Media.Media3D.Visual3D)
                {
                    parent = VisualTreeHelper.GetParent(source);
                }

                source = parent ?? LogicalTreeHelper.GetParent(source);
            }

            return source as T;
        }

        /// <summary>
        /// The tree item holding the data item, searched through the realized containers at every
        /// level; null when it is not realized.
        /// </summary>
        public static TreeViewItem ContainerFromItem(ItemsControl itemsControl, object item)
        {
            if (itemsControl == null)
            {
                return null;
            }

            if (itemsControl.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
            {
                return container;
            }

            foreach (var child in itemsControl.Items)
            {
                if (itemsControl.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem childContainer)
                {
                    var found = ContainerFromItem(childContainer, item);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The tab's view model: the header control's or the hosted view's data context.
        /// </summary>
        public static ITabViewModel GetTabViewModel(TabItem tabItem)
        {
            return ((tabItem?.Header as FrameworkElement)?.DataContext
                    ?? (tabItem?.Content as FrameworkElement)?.DataContext) as ITabViewModel;
        }
    }
}
