using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class CountToVisibilityConverter : IValueConverter
    {
        public CountToVisibilityConverter()
        {
            //do nothing
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be "True" or "False" text; null or anything else makes bool.Parse
            // throw.
            var isReverse = bool.Parse(parameter as string);
            // Hidden rather than Collapsed, so the element keeps its layout space when not shown.
            var visibility = Visibility.Hidden;
            // Unboxing requires an int; a long or other numeric type throws.
            int iValue = (int) value;
            if (!isReverse) //if we are in a masking state
            {
                if (iValue > 0) // there are some items so we show the label
                    visibility = Visibility.Visible;
            }
            else // we are in a revealing state
            {
                if (iValue == 0) // there are no items to we show the label too
                    visibility = Visibility.Visible;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
