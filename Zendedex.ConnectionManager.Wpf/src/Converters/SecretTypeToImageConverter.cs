using Zendedex.ConnectionManager.Common.Constants;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Converter for secret type to image
    /// </summary>
    public class SecretTypeToImageConverter :
        IValueConverter
    {
        /// <summary>
        /// Converts the type of an object to an image 
        /// </summary>
        /// <param name="value"> SecretType </param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bmi = new BitmapImage();

            // A null value returns an empty image. A non-null value must be a boxed SecretType, or
            // the cast throws.
            if (value != null)
            {
                switch ((SecretType)value)
                {
                    case SecretType.SecretServer:
                        bmi = new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsSource;component/Images/remote_secret.png", UriKind.Relative));
                        break;

                    case SecretType.WebPassword:
                        bmi = new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsSource;component/Images/password.png", UriKind.Relative));
                        break;

                    case SecretType.Local:
                    // Local and any unlisted SecretType share the plain secret icon.
                    default:
                        bmi = new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsSource;component/Images/secret.png", UriKind.Relative));
                        break;
                }
            }

            return bmi;
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="value"> Visability </param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
