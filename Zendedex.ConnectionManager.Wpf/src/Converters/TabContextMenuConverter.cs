/*
 * Supplies localized labels for tab context menu items by looking up the parameter as a key in the
 * TabControl text source, ignoring the bound value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MvvmCross;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class TabContextMenuConverter : IValueConverter
    {
        /// <summary>
        /// Fetched once when the class is first used, so the localization singleton must be
        /// registered before then.
        /// </summary>
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var paramStr = parameter as string;
            var str = localization.GetText("TabControl", paramStr);
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
