namespace Zendedex.ConnectionManager.Wpf.Converters
{
    using System;
    using System.Globalization;
    using Constants = Zendedex.ConnectionManager.Common.Constants;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    ///     SecretTypeToVisibilityConverter.
    /// </summary>
    public class SecretTypeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        ///     The convert.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The targetType.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The <see cref="object" />.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var paramStr = (string)parameter;
            // Hidden rather than Collapsed keeps the element's layout space, so the surrounding
            // controls do not shift.
            var result = Visibility.Hidden;
            // A null value throws here, since unboxing null into an enum fails.
            var type = (Constants.SecretType)value;
            // The parameter names which single type makes the element visible; an unknown or
            // missing parameter leaves it hidden.
            if (type == Constants.SecretType.Video && paramStr == "Video" ||
                (type == Constants.SecretType.Record && paramStr == "Record" ||
                 type == Constants.SecretType.Ssh && paramStr == "Ssh"))
            {
                result = Visibility.Visible;
            }

            return result;
        }

        /// <summary>
        ///     The convert back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The targetType.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The <see cref="object" />.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
