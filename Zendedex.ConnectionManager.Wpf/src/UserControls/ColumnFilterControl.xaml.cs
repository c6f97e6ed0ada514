/*
 * Shows a list of columns the user can tick, and pushes the choice to the owner. SetColumnsList
 * builds a private copy of the given filters and shows it in templateList. Button_Click hands that
 * copy to the control's DataContext, which must implement IColumnFilter, and then calls
 * UpdateColumns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Wpf.Models;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for ColumnFilterControl.xaml
    /// </summary>
    public partial class ColumnFilterControl : UserControl
    {
        private MvxObservableCollection<ColumnDefinitionFilter> Columns { get; set; }

        public ColumnFilterControl()
        {
            InitializeComponent();
            // The list binds to this control, while the control's own DataContext stays the
            // IColumnFilter that Button_Click uses.
            templateList.DataContext = this;
            Columns = new MvxObservableCollection<ColumnDefinitionFilter>();
        }

        public void SetColumnsList(List<ColumnDefinitionFilter> list)
        {
            // A new collection is built on every call, so earlier unsaved ticks are dropped. Each
            // item is a new ColumnDefinitionFilter holding the copied IsSelected and
            // ColumnDefinition, so the caller's objects stay unchanged until Button_Click hands
            // these copies over.
            Columns = new MvxObservableCollection<ColumnDefinitionFilter>();
            list.ForEach(i => { Columns.Add(new ColumnDefinitionFilter() { IsSelected = i.IsSelected, ColumnDefinition = i.ColumnDefinition }); });
            // Columns raises no change notification, so the list is pointed at the new instance
            // directly.
            templateList.ItemsSource = Columns;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as IColumnFilter).ColumnDefinitionsFilterList = this.Columns;

            (this.DataContext as IColumnFilter).UpdateColumns();
        }

        private void CheckTemplate_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // to keep the color of row hightlighted
            e.Handled = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // This is -1 when the list is empty, and the check below skips that case.
            var itemCount = templateList.Items.Count - 1;
            if (itemCount >= 0)
                templateList.ScrollIntoView(templateList.Items[itemCount]);
        }

        private void templateList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the list becomes visible, it returns to the first item.
            if (templateList.Visibility == Visibility.Visible)
            {
                if (templateList.Items.Count > 0)
                    templateList.ScrollIntoView(templateList.Items[0]);
            }
        }
    }
}
