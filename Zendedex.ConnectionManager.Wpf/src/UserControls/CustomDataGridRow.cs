/*
 * A DataGridRow with one added bool dependency property, IsMultiSelected, which defaults to false.
 * CustomDataGrid creates these rows, and styles or bindings can set it or trigger on it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    public class CustomDataGridRow : DataGridRow
    {
        public CustomDataGridRow()
        {
        }

        public static readonly DependencyProperty IsMultiSelectedProperty =
            DependencyProperty.Register("IsMultiSelected", typeof(bool), typeof(CustomDataGridRow), new UIPropertyMetadata(false));

        public bool IsMultiSelected
        {
            get { return (bool)GetValue(IsMultiSelectedProperty); }
            set { SetValue(IsMultiSelectedProperty, value); }
        }
    }
}
