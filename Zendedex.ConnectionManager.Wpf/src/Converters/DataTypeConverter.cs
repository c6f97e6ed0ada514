/*
 * Returns the bound value's runtime type. A null value yields Binding.DoNothing, so the target
 * keeps its current value. Converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class DataTypeConverter : IValueConverter
    {
        public DataTypeConverter()
        {
            //do nothing
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value?.GetType() ?? Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
