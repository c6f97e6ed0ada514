using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Converter for locked server image
    /// </summary>
    public class LockedServerToImageConverter :
        IValueConverter
    {
        /// <summary>
        /// Gets a resource image for the repository
        /// </summary>
        /// <param name="value">Whether the server is locked</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns><see cref="BitmapImage"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns an empty BitmapImage, so nothing is drawn.
            BitmapImage customBitmapImage = new BitmapImage();

            if (value != null)
            {
                // A non-null value must be a boxed bool, or the cast throws.
                if ((bool)value)
                {
                    customBitmapImage = new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsSource;component/Images/BlueServer_Locked.png", UriKind.Relative));
                }
                else
                {
                    customBitmapImage = new BitmapImage(new Uri(@"/Zendedex.ConnectionManager.AssetsSource;component/Images/BlueServer_Connected.png", UriKind.Relative));
                }

                return customBitmapImage;
            }

            return customBitmapImage;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value"></param>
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
