/*
 * Picks the tree icon for a repository node in a multi-binding. The first bound value is tested
 * for RepositoryViewModel, and the string parameter chooses between the expanded and collapsed
 * image of the state found. Local repositories are tested first, then locked ones, and every other
 * repository gets the Secret Server image. Anything else yields an empty BitmapImage.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Locked repo to image
    /// </summary>
    public class RepositoryLockedToIconMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Locked repo to image
        /// </summary>
        /// <param name="values"><see cref="RepositoryViewModel"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Default result for values that are not a repository: a BitmapImage with no source,
            // so nothing is drawn.
            BitmapImage bitmapImage = new BitmapImage();

            // Only values[0] is read, so an empty values array makes this index throw.
            if (values[0] is RepositoryViewModel repositoryViewModel)
            {
                // The match is exact and case-sensitive, so a null or any other parameter selects
                // the collapsed image.
                bool IfExpandedIsTrue = parameter as string == "IsExpandedTrue";
                // Tested before IsLocked, so a local repository gets the local icon whatever its
                // lock state.
                if (repositoryViewModel.IsLocalRepository)
                {
                    bitmapImage = IfExpandedIsTrue
                            ? new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/Expand_OpenLocalDatabase_BlueText.png", UriKind.Relative))
                            : new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/LocalDatabase_BlueText.png", UriKind.Relative));
                }
                else if (repositoryViewModel.IsLocked)
                {
                    bitmapImage = IfExpandedIsTrue
                       ? new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/Expand_OpenLocalDatabase_BlueText.png", UriKind.Relative))
                        : new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsStorage;component/Images/LocalDatabase_Locked_BlueText.png", UriKind.Relative));
                }
                else
                {
                    // Reached for a repository that is neither local nor locked.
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
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The multi-binding must stay one-way, because a binding that pushes values back would
            // throw here.
            throw new NotImplementedException();
        }
    }
}
