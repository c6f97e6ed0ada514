using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Converter for header control toggle based on selection type
    /// </summary>
    public class RepositoriesViewModelToVisibilityConverter :
        IValueConverter
    {
        /// <summary>
        /// Gets the header visibility for the selected item
        /// </summary>
        /// <param name="value"><see cref="RepositoryViewModel"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Text to check against</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The default is Visible, so any combination not matched below shows the element.
            var visibility = Visibility.Visible;

            bool managementHeaderControlCheck = false;
            var paramString = parameter as string;

            if (paramString != null)
            {
                managementHeaderControlCheck = paramString.Contains("ManagementHeaderControl");
            }

            var repositoryViewModel = value as RepositoryViewModel;

            // Normal headers collapse when a repository is selected. The management header is
            // Hidden, keeping its layout space, when none is selected.
            if (repositoryViewModel != null && !managementHeaderControlCheck)
            {
                visibility = Visibility.Collapsed;
            }
            else if (repositoryViewModel == null && managementHeaderControlCheck)
            {
                visibility = Visibility.Hidden;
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
