using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Context menu type for repository 
    /// </summary>
    public class RepositoryTypeToContextMenuConverter : IValueConverter
    {
        /// <summary>
        /// Context menu for local folder items
        /// </summary>
        public static ContextMenu LocalFolderContextMenu;

        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();

        /// <summary>
        /// Converter returns the local folder menu if the item has a local repository
        /// </summary>
        /// <param name="value"><see cref="FolderViewModel"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns><see cref="ContextMenu"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var folderViewModel = value as FolderViewModel;

            // A null or non-folder value throws on RepositoryId and is caught, so it gets no menu.
            try
            {
                // Only local-repository folders get a menu. A null repository from the provider
                // throws and ends in the catch.
                return repositoryProvider.GetRepository(
                           folderViewModel.RepositoryId).Type == SecretRepositoryType.Local
                    ? LocalFolderContextMenu
                    : null;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("How did you get here?!?!?!");
        }
    }
}
