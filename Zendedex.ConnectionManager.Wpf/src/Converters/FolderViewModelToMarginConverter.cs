using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Converter for folder node margins
    /// </summary>
    public class FolderViewModelToMarginConverter :
       IValueConverter
    {
        /// <summary>
        /// It associates folder paths with margins
        /// </summary>
        /// <param name="value"><see cref="FolderViewModel"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>String of the proper margin in <see cref="System.Windows.Thickness"/> format.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a FolderViewModel, null included, gets the same -2 on all four
            // sides, so the node has no indent.
            if (value is FolderViewModel)
            {
                // FullPath is assumed non-null here; a folder with no path would throw in the
                // Count call.
                var folderPath = ((FolderViewModel)value).FullPath;
                //Get number of parent folders and use it to calculate left margin
                var folderCount = folderPath.Count(c => c == '/');

                // Each '/' in the path adds 15 units of left indent. For example, "a/b/c" holds
                // two slashes, giving "30,-2,-2,-2".
                return $"{folderCount * 15},-2,-2,-2";
            }

            return "-2,-2,-2,-2";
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
