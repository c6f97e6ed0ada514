using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Secret server to visibility converter
    /// </summary>
    public class SecretServerToVisibilityConverter :
        IValueConverter
    {
        /// <summary>
        /// Converts the type of an object to Visability 
        /// </summary>
        /// <param name="value">Type to convert</param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Text to check against</param>
        /// <param name="culture"></param>
        /// <returns><see cref="Visibility"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = Visibility.Collapsed;
            string paramString = parameter as string;
            var repositoryViewModel = value as RepositoryViewModel;
            // The HasSecretServerRepository parameter only tests whether a RepositoryViewModel is
            // present; the repository type is ignored.
            if (!String.IsNullOrWhiteSpace(paramString))
            {
                if (paramString.Contains("HasSecretServerRepository"))
                {
                    return repositoryViewModel == null ? Visibility.Collapsed : Visibility.Visible;

                }
            }

            // Without that parameter, only secret-server repository nodes show. Every other value
            // is collapsed.
            if (repositoryViewModel != null)
            {
                if (repositoryViewModel.IsSecretServerRepository)
                {
                    visibility = Visibility.Visible;
                }
            }

            return visibility;
        }   

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="value"> Visability</param>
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
