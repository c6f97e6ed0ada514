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
    /// Visibility for Secret Server items
    /// </summary>
    public class SecretServerItemToVisibilityConverter :
        IValueConverter
    {
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();

        /// <summary>
        /// Converts the type of an object to Visability 
        /// </summary>
        /// <param name="value"> Type to convert </param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = Visibility.Collapsed;
            var repositoryViewModel = value as RepositoryViewModel;

            if (repositoryViewModel != null)
            {
                // A secret-server repository node is collapsed on purpose. Only its folders show.
                if (repositoryViewModel.IsSecretServerRepository)
                {
                    visibility = Visibility.Collapsed;
                    return visibility;
                }
            }

            var folderViewModel = value as FolderViewModel;
            if (folderViewModel != null)
            {
                // Lookup failures are swallowed, and the folder stays collapsed.
                try
                {
                    if (repositoryProvider.GetRepository(folderViewModel.RepositoryId).Type ==
                        Common.Constants.SecretRepositoryType.SecretServer)
                        visibility = Visibility.Visible;
                }
                catch
                {
                }
            }

            return visibility;
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="value"> Visability </param>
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
