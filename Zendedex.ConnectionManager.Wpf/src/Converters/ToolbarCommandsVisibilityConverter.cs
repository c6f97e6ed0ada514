/*
 * Converts a toolbar commands visibility setting for binding; Convert only casts the value and
 * returns false whatever it is.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    using Constants = Zendedex.ConnectionManager.Common.Constants;

    public class ToolbarCommandsVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast still throws when the value is not a ToolbarCommandsVisibility, including
            // null.
            var selectedtype = (Constants.ToolbarCommandsVisibility)value;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
