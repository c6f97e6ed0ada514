/*
 * Subtracts a number, given as a string ConverterParameter, from a bound double, and keeps the
 * original when it is not larger. ConvertBack returns the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ActualSizeMinusValueConverter : IValueConverter
    {
        public ActualSizeMinusValueConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // double.Parse reads the text with the current thread culture, not the culture
            // argument. For example, "10" turns a width of 250 into 240.
            var minusValue = double.Parse(parameter as string);

            var width = (double)value;
            if (width > minusValue)
            {
                width = width - minusValue;
            }
            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
