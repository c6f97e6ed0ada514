/*
 * Subtracts the second bound double from the first for a multi-binding. The first value is
 * returned unchanged when it is not larger than the second, and any failure to read the two values
 * yields 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ActualSizeMinusMultiValueConverter : IMultiValueConverter
    {
        public ActualSizeMinusMultiValueConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var factor = (double)values[1];
                var width = (double)values[0];
                // For example, 300 and 40 give 260, while 30 and 40 give 30. The subtraction
                // therefore never produces a result at or below zero.
                if (width > factor)
                {
                    width = width - factor;
                }

                return width;
            }
            catch
            {
                // Covers a values array with fewer than two elements, or an element that is not a
                // boxed double.
                return 0;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
