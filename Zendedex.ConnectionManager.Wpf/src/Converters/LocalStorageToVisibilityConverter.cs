using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Local storage to visibility converter
    /// </summary>
    public class LocalStorageToVisibilityConverter :
        IValueConverter
    {
        /// <summary>
        /// Converts the type of an object to Visability 
        /// </summary>
        /// <param name="value"> Object to convert </param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = Visibility.Collapsed;
            // Only local repository nodes show; folders and other values collapse.
            var repositoryViewModel = value as RepositoryViewModel;

            if (repositoryViewModel != null)
            {
                if (repositoryViewModel.IsLocalRepository)
                {
                    visibility = Visibility.Visible;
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
