using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Auto adjust height for resolution changes
    /// </summary>
    public class HeightToMarginConverter :
       IMultiValueConverter
    {
        /// <summary>
        /// Auto adjust height 
        /// </summary>
        /// <param name="values">Screen height and scaled screen height</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns><see cref="Thickness"/></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any bad input, such as a missing slot, null or a non-double, falls into the catch
            // and yields a zero margin rather than an exception.
            try
            {
                var screenHeight = (double)values[0];
                var scaledScreenHeight = (double)values[1];

                // A scaled height of zero or less, or an unbounded screen height, disables the
                // adjustment.
                if (scaledScreenHeight > 0 &&
                    screenHeight < double.MaxValue)
                {
                    //Auto adjust to screen resolution/scaling changes
                    return new Thickness(0, 0, 0, -((screenHeight - scaledScreenHeight) * 2 - 1));
                }
                else
                {
                    return new Thickness(0, 0, 0, 0);
                }
            }
            catch
            {
                return new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
