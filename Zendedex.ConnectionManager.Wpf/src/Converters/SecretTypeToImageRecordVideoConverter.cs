namespace Zendedex.ConnectionManager.Wpf.Converters
{
    using System;
    using System.Globalization;
    using Constants = Zendedex.ConnectionManager.Common.Constants;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    /// <summary>
    ///     SecretTypeToImageRecordVideoConverter.
    /// </summary>
    public class SecretTypeToImageRecordVideoConverter : IValueConverter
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
            // An empty BitmapImage is returned for a null value, so the bound image shows nothing
            // rather than failing.
            var result = new BitmapImage();

            if (value != null)
            {
                // A non-null value that is not a SecretType throws an InvalidCastException here,
                // because unboxing needs the exact enum type.
                switch ((Constants.SecretType)value)
                {
                    case Constants.SecretType.Record:
                        // Relative URIs resolve against the application base, so the icon files
                        // must be shipped under Resources/Icons.
                        result = new BitmapImage(new Uri("Resources/Icons/secrecordicon.ico", UriKind.Relative));
                        break;
                    case Constants.SecretType.Video:
                        result = new BitmapImage(new Uri("Resources/Icons/secvideoicon.ico", UriKind.Relative));
                        break;
                    // Every type other than Record and Video, Ssh included, falls back to the
                    // generic secret icon.
                    default:
                        result = new BitmapImage(new Uri("Resources/Icons/secste.ico", UriKind.Relative));
                        break;
                }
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
