/*
 * Binds radio-style check boxes to a direction string: a box is checked when the bound string
 * equals its parameter, and checking it writes that parameter back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            string comparisonText = parameter as string;

            // Null on both sides also counts as equal.
            if (str == comparisonText)
            {
                return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isChecked = (bool) value;
            string paramText = parameter as string;

            // Only down, right and left are written back; an unchecked box or any other parameter
            // yields an empty string.
            if (isChecked)
            {
                if (paramText == "down")
                {
                    return "down";
                }
                else if (paramText == "right")
                {
                    return "right";
                }
                else if (paramText == "left")
                {
                    return "left";
                }
            }
            return "";
        }
    }
}
