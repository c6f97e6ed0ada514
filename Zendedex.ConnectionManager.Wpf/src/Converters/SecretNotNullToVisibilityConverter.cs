using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Converter for visibility based on secret exists
    /// </summary>
    public class SecretNotNullToVisibilityConverter :
        IValueConverter
    {
        /// <summary>
        /// Converts the type of an object to Visability 
        /// </summary>
        /// <param name="value"> IExplorerViewModel </param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns><see cref="Visibility"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden rather than Collapsed keeps layout space for the absent secret.
            Visibility visibility = Visibility.Hidden;

            // Only SecretViewModel instances show; a derived type matched by "is" also counts.
            if (value is SecretViewModel)
                visibility = Visibility.Visible;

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
