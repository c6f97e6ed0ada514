using Zendedex.ConnectionManager.Common.Constants;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Hides header when repo is unlocking
    /// </summary>
    public class RepositoryIsUnlockingToVisibilityConverter :
        IValueConverter
    {
        /// <summary>
        /// Gets the visibility of a named element for the explorer content type
        /// </summary>
        /// <param name="value"><see cref="ExplorerContentType"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Name of the element</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // paramString is dereferenced without a null check, so a missing parameter throws when
            // content matches one of the states below.
            string paramString = parameter as string;

            Visibility visibility = Visibility.Collapsed;
            // The value must be a boxed ExplorerContentType; null throws here.
            ExplorerContentType content = (ExplorerContentType)value;

            // In Locked, Error and Disconnected states, only OutlookHeader shows.
            if (content == ExplorerContentType.Locked ||
                content == ExplorerContentType.Error ||
                content == ExplorerContentType.Disconnected)
            {
                if (paramString.Equals("OutlookHeader"))
                {
                    visibility = Visibility.Visible;
                }
            }

            // SettingsButton shows in both Configured and Unlocking states.
            if (content == ExplorerContentType.Configured ||
                content == ExplorerContentType.Unlocking)
            {
                if (paramString.Equals("SettingsButton"))
                    return Visibility.Visible;
            }

            if (content == ExplorerContentType.Configured)
            {
                if (paramString.Equals("SecondaryPanel"))
                    return Visibility.Visible;
            }

            if (content == ExplorerContentType.Unlocking)
            {
                if (paramString.Equals("UnlockPanel"))
                    return Visibility.Visible;
            }

            // Any element name or state not matched above stays collapsed.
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
