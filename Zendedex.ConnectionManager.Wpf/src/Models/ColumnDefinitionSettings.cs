/*
 * Groups five observable column lists, one for each named section. None of the lists is created
 * here, so each one is null until a caller assigns it.
 */
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Models
{
    public class ColumnDefinitionSettings
    {
        public ColumnDefinitionSettings()
        {

        }

        public MvxObservableCollection<ColumnDefinitionFilter> LocalStorageColumns { get; set; }
        public MvxObservableCollection<ColumnDefinitionFilter> SecretServerColumns { get; set; }
        public MvxObservableCollection<ColumnDefinitionFilter> FavoritesColumns { get; set; }
        public MvxObservableCollection<ColumnDefinitionFilter> SharedWithMeColumns { get; set; }
        public MvxObservableCollection<ColumnDefinitionFilter> RootColumns { get; set; }
    }
}
