namespace Zendedex.ConnectionManager.Wpf.Managers
{
    using MvvmCross.ViewModels;
    using Zendedex.ConnectionManager.Wpf.Models;

    /// <summary>
    /// IColumnDefinitionManager.
    /// </summary>
    public interface IColumnDefinitionManager
    {
        /// <summary>
        /// Load And Create Default Columns Settings.
        /// </summary>
        /// <param name="viewName">The view name.</param>
        /// <returns>ColumnDefinitionsCollection.</returns>
        MvxObservableCollection<ColumnDefinitionFilter> LoadColumnSettings(string viewName);

        /// <summary>
        /// SaveColumnDefinitionSettings.
        /// </summary>
        /// <param name="viewName">The view name.</param>
        /// <param name="columnsCollection">The columns collection.</param>
        void SaveColumnDefinitionSettings(string viewName, MvxObservableCollection<ColumnDefinitionFilter> columnsCollection);
    }
}
