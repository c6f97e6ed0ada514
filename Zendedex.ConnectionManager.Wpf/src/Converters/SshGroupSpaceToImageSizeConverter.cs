/*
 * Derives an image size from a group's spacing: half the space less 20 for ContainerImage,
 * otherwise two thirds of it; e.g. 100 gives 30 or about 66.7.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class SshGroupSpaceToImageSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double result = 0;
            var groupSpace = (double)value;
            if (parameter.ToString().Equals("ContainerImage"))
            {
                // Spaces below 40 give a negative size here.
                result = groupSpace / 2 - 20;
            }
            else
            {
                result = groupSpace / 1.5; 
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
