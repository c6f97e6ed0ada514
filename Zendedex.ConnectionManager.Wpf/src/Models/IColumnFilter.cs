/*
 * Contract for objects that expose a bindable list of column definition filters and an
 * UpdateColumns call.
 */
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Models
{
    interface IColumnFilter
    {
        void UpdateColumns();
        MvxObservableCollection<ColumnDefinitionFilter> ColumnDefinitionsFilterList
        {
            get; set;
        }
    }
}
