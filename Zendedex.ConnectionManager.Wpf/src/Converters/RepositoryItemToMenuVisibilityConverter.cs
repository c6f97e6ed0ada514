using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Repository item to menu visibility
    /// </summary>
    public class RepositoryItemToMenuVisibilityConverter :
        IValueConverter
    {
        /// <summary>
        /// The provider is resolved once, when the type is first used, and is shared by all
        /// instances.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();

        /// <summary>
        /// Converter for metadata for Repository item to menu visibility
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = Visibility.Collapsed;

            //Repositories always have a menu
            if (value is RepositoryViewModel)
            {
                visibility = Visibility.Visible;
                return visibility;
            }

           
            var folderViewModel = value as FolderViewModel;

            if (folderViewModel != null)
            {
                // Lookup failures for a folder's repository are swallowed, and the menu stays
                // collapsed.
                try
                {
                    if (repositoryProvider.GetRepository(folderViewModel.RepositoryId).Type ==
                        Common.Constants.SecretRepositoryType.Local)
                    {
                        visibility = Visibility.Visible;
                        return visibility;
                    }
                }
                catch
                {
                }

            }

            return visibility;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
