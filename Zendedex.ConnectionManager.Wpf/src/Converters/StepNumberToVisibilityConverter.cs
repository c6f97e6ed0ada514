/*
 * Shows an element only while the bound step number equals the integer in the parameter; e.g.
 * parameter "2" makes step 2 Visible and step 3 Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    class StepNumberToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility result = Visibility.Hidden;

            var paramStr = parameter as string;
            // The parameter must be an integer string, since int.Parse throws otherwise.
            var step = int.Parse(paramStr);

            if ((int)value == step)
            {
                return Visibility.Visible;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
