/*
 * Converts between colour strings stored without a leading hash and the #-prefixed form used by
 * the UI: Convert adds # when missing, ConvertBack strips it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class SshTerminalColorsToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = value as string;
            if (result.Contains("#"))
            {
                return result;
            }
            else
            {
                return "#" + result;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = value.ToString();
            // Every # in the string is removed, not just a leading one, so ##FF0000 comes back as
            // FF0000.
            if (result.Contains("#"))
            {
                return result.Replace("#", "");
            }
            else
            {
                return result;
            }
        }
    }
}
