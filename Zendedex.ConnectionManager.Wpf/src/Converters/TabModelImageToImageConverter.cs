/*
 * Picks the tab icon for a connection type, loading an icon by relative URI from Resources/Icons;
 * Avb and Video share the video icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Zendedex.ConnectionManager.Core.Constants;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class TabModelImageToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty image is the result for null and for any value without a case, so the tab
            // shows no icon rather than failing.
            BitmapImage result = new BitmapImage();
            if (value != null)
            {
                // The value must be a boxed TabModelImage; other types make the cast throw.
                switch ((TabModelImage) value)
                {
                    case TabModelImage.Avb:
                        result = new BitmapImage(new Uri("Resources/Icons/secvideoicon.ico", UriKind.Relative));
                        break;
                    case TabModelImage.Ssh:
                        result = new BitmapImage(new Uri("Resources/Icons/secssh.ico", UriKind.Relative));
                        break;
                    case TabModelImage.Telnet:
                        result = new BitmapImage(new Uri("Resources/Icons/telnet.ico", UriKind.Relative));
                        break;
                    case TabModelImage.Rdp:
                        result = new BitmapImage(new Uri("Resources/Icons/secrdp.ico", UriKind.Relative));
                        break;
                    case TabModelImage.Vnc:
                        result = new BitmapImage(new Uri("Resources/Icons/secvnc.ico", UriKind.Relative));
                        break;
                    case TabModelImage.Video:
                        result = new BitmapImage(new Uri("Resources/Icons/secvideoicon.ico", UriKind.Relative));
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Images are not mapped back; the value passes through unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
