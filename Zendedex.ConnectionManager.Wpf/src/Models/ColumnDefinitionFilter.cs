/*
 * Pairs one column with a flag that records whether it is selected.
 */
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Models
{
    public class ColumnDefinitionFilter
    {
        public ColumnDefinitionFilter()
        {

        }

        public Column ColumnDefinition { get; set; }
        public bool IsSelected { get; set; }
    }
}
