using Zendedex.ConnectionManager.Common.Constants;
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
    /// Local storage to visibility converter
    /// </summary>
    public class LocalStorageItemToVisibilityConverter :
        IValueConverter
    {
        /// <summary>
        /// The provider is resolved once, when the type is first used. The IoC container must
        /// therefore be set up before any binding uses this converter.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();

        /// <summary>
        /// Converts the type of an object to Visability 
        /// </summary>
        /// <param name="value"> Object to convert </param>
        /// <param name="targetType"></param>
        /// <param name="parameter"> Text to check against</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-blank string parameter stops local repository nodes from showing. Local
            // folders can still show.
            var hasParameter = !String.IsNullOrWhiteSpace(parameter as string);
            var visibility = Visibility.Collapsed;
            var repositoryViewModel = value as RepositoryViewModel;


            if (repositoryViewModel != null)
            {
                // A repository node is never checked through the provider; only folder nodes are.
                if (repositoryViewModel.IsLocalRepository && !hasParameter)
                {
                    visibility = Visibility.Visible;
                    return visibility;
                }
            }

            var folderViewModel = value as FolderViewModel;
            if (folderViewModel != null)
            {
                // Unlike the menu converter, there is no try/catch here. Whatever GetRepository
                // throws, or a null result, reaches the binding.
                if (repositoryProvider.GetRepository(folderViewModel.RepositoryId).Type ==
                    SecretRepositoryType.Local)
                    visibility = Visibility.Visible;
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
