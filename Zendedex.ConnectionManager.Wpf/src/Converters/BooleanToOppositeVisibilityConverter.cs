using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Provides conversion from Boolean to <seealso cref="Visibility"/> and back.
    /// </summary>
    public sealed class BooleanToOppositeVisibilityConverter : IValueConverter
    {
        public BooleanToOppositeVisibilityConverter()
        {
        }

        /// <summary>
        /// Converts a <see cref="Boolean"/> to a <see cref="Visibility"/> object.
        /// </summary>
        /// <param name="value">The <see cref="Boolean"/> value.</param>
        /// <param name="targetType">The target type (not used).</param>
        /// <param name="parameter">The parameter value (not used).</param>
        /// <param name="culture">The culture info (not used).</param>
        /// <returns>A <see cref="Visibility"/> object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True hides the element by collapsing it; false shows it.
            if ((bool)value)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Converts a <see cref="Visibility"/> to a <see cref="Boolean"/> object.
        /// </summary>
        /// <param name="value">The <see cref="Visibility"/> value.</param>
        /// <param name="targetType">The target type (not used).</param>
        /// <param name="parameter">When true, the result is inverted.</param>
        /// <param name="culture">The culture info (not used).</param>
        /// <returns>A <see cref="Boolean"/> object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-Visibility value yields false before the optional inversion.
            var result = value is Visibility && (Visibility)value == Visibility.Visible;
            // A non-null parameter must be a boolean, or the cast throws.
            if (parameter != null && (bool)parameter)
            {
                result = !result;
            }
            return result;
        }
    }
}
