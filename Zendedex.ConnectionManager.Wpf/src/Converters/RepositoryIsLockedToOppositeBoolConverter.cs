using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Repository locked to opposite bool converter
    /// </summary>
    public class RepositoryIsLockedToOppositeBoolConverter :
        IValueConverter
    {
        /// <summary>
        /// Returns true when the repository is not locked
        /// </summary>
        /// <param name="value"><see cref="RepositoryViewModel"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a RepositoryViewModel, null included, returns false. Such
            // elements stay disabled.
            var enabled = false;

            var repositoryViewModel = value as RepositoryViewModel;

            if (repositoryViewModel != null)
            {
                enabled = !repositoryViewModel.IsLocked;
            }

            return enabled;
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
