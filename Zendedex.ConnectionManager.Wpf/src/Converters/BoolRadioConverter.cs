using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class BoolRadioConverter : IValueConverter
    {
        public BoolRadioConverter() { }

        public bool Inverse { set; get; }

        /// <summary>
        /// Convert bool to selected choice
        /// </summary>
        /// <param name="value">bool value</param>
        /// <param name="targetType">The type this converter is bound to</param>
        /// <param name="parameter">Unused</param>
        /// <param name="culture">Unused</param>
        /// <returns>The value, inverted when Inverse is set</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var booleanValue = (bool)value;
            return Inverse ? !booleanValue : booleanValue;
        }


        /// <summary>
        /// Fire conversion back to the source
        /// </summary>
        /// <param name="value">The new value</param>
        /// <param name="targetType">The type this converter is bound to</param>
        /// <param name="parameter">Unused</param>
        /// <param name="culture">The language culture</param>
        /// <returns>Null when unchecked, otherwise the opposite of Inverse</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null for the radio button being unchecked lets only the checked button
            // write back to the source.
            if (!(bool)value)
                return null;

            // With Inverse set, checking this button stores false.
            return !Inverse;
        }
    }
}
