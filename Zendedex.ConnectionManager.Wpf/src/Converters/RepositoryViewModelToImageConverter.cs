/*
 * Chooses the tree icon for a single bound repository node. It uses the same order of tests and
 * the same image paths as RepositoryLockedToIconMultiConverter: local first, then locked, then
 * Secret Server. The parameter picks the expanded variant of each. A value that is not a
 * RepositoryViewModel, null included, gets an empty BitmapImage.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Repo to image
    /// </summary>       
    public class RepositoryViewModelToImageConverter :
        IValueConverter
    {
        /// <summary>
        /// Gets a resource image for the type of repo
        /// </summary>
        /// <param name="value"><see cref="RepositoryViewModel"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns><see cref="BitmapImage"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as cast yields null for any other type, which falls through to the empty image.
            var repositoryViewModel = value as RepositoryViewModel;
            // A BitmapImage with no source is returned when no repository matches, so the image
            // shows nothing.
            BitmapImage bitmapImage = new BitmapImage();

            // True only for the exact string IsExpandedTrue; a null or any other parameter gives
            // the collapsed variant.
            bool IfExpandedIsTrue = parameter as string == "IsExpandedTrue";

            if (repositoryViewModel != null)
            {
                // Tested before IsLocked, so a locked local repository still shows the local
                // image.
                if (repositoryViewModel.IsLocalRepository)
                {
                    bitmapImage = IfExpandedIsTrue 
                            ? new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/Expand_OpenLocalDatabase_BlueText.png", UriKind.Relative))
                            : new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/LocalDatabase_BlueText.png", UriKind.Relative));
                }
                else if (repositoryViewModel.IsLocked)
                {
                    // A locked repository that is not local shows the locked database image when
                    // collapsed.
                    bitmapImage = IfExpandedIsTrue
                       ? new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/Expand_OpenLocalDatabase_BlueText.png", UriKind.Relative))
                        : new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/LocalDatabase_Locked_BlueText.png", UriKind.Relative));
                }
                else
                {
                    // Any repository that is neither local nor locked gets the Secret Server image
                    // pair.
                    bitmapImage = IfExpandedIsTrue
                        ? new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/Expand_SecretServerDatabase_BlueText.png", UriKind.Relative))
                        : new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/SecretServerDatabase_BlueText.png", UriKind.Relative));

                }

                return bitmapImage;
            }

            return bitmapImage;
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
            // Returns the image unchanged, since nothing maps back to a repository.
            return value;
        }
    }
}
