using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    /// <summary>
    /// Attached command run with the newly selected node whenever a tree view's selection changes
    /// (TreeView.SelectedItem cannot be bound).
    /// </summary>
    public static class TreeViewSelection
    {
        public static readonly DependencyProperty SelectedItemChangedCommandProperty =
            DependencyProperty.RegisterAttached("SelectedItemChangedCommand", typeof(ICommand), typeof(TreeViewSelection),
                new PropertyMetadata(null, OnSelectedItemChangedCommandChanged));

        public static ICommand GetSelectedItemChangedCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(SelectedItemChangedCommandProperty);
        }

        public static void SetSelectedItemChangedCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(SelectedItemChangedCommandProperty, value);
        }

        private static void OnSelectedItemChangedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TreeView treeView)
            {
                treeView.SelectedItemChanged -= TreeView_SelectedItemChanged;
                if (e.NewValue != null)
                {
                    treeView.SelectedItemChanged += TreeView_SelectedItemChanged;
                }
            }
        }

        private static void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var command = GetSelectedItemChangedCommand((DependencyObject)sender);
            if (command != null && command.CanExecute(e.NewValue))
            {
                command.Execute(e.NewValue);
            }
        }
    }
}
