/*
 * Shows or hides a repository tree item by the repository it belongs to. With no parameter, only
 * secret view models are shown. With a boolean parameter, items are shown when their repository's
 * local state matches it: local repositories for true, others for false. Lookups go through one
 * shared provider, and a null or failing lookup leaves the item Hidden.
 */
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
    /// Hides/shows based on Type (local/sss)
    /// </summary>
    public class SecretToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Resolved once from the MvvmCross container when the type is initialized, then shared by
        /// all instances.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();

        /// <summary>
        /// Converter for Secret to Visibility
        /// </summary>
        /// <param name="value"><see cref="SecretViewModel"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Whether the item is expected to be local</param>
        /// <param name="culture"></param>
        /// <returns><see cref="Visibility"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter selects the secret-type test instead of the repository-type test.
            var hasSecretView = false;
            var forLocal = false;

            if (parameter == null)
            {
                hasSecretView = true;
            }
            else
            {
                // bool.Parse accepts True or False in any case. It runs outside the try, so any
                // other text throws FormatException to the caller.
                forLocal = bool.Parse(parameter.ToString());
            }

            var visibility = Visibility.Hidden;
            // Values that are not a RepositoryEntityViewModel stay Hidden.
            var explorerEntityViewModel = value as RepositoryEntityViewModel;
            if (explorerEntityViewModel != null)
            {
                try
                {
                    // A lookup that throws is swallowed by the empty catch and leaves the result
                    // Hidden.
                    var repo = repositoryProvider.GetRepository(explorerEntityViewModel.RepositoryId);
                    if (repo != null)
                    {
                        if (hasSecretView)
                        {
                            visibility = (explorerEntityViewModel is SecretServerSecretViewModel ||
                                          explorerEntityViewModel is SecretViewModel)
                                ? Visibility.Visible
                                : Visibility.Hidden;
                        }
                        else
                        {
                            // Visible when the repository's local state equals forLocal. For a
                            // local repository, true gives !(true ^ true) = Visible, and false
                            // gives !(true ^ false) = Hidden.
                            visibility = !((repo.Type == Common.Constants.SecretRepositoryType.Local) ^ forLocal)
                                ? Visibility.Visible
                                : Visibility.Hidden;
                        }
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
