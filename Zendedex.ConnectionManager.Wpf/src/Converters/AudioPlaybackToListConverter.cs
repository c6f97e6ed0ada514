/*
 * Supplies a list of every AudioResources enum value, whatever value is bound, so a view can offer
 * all of them as choices.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class AudioPlaybackToListConverter : IValueConverter
    {
        public AudioPlaybackToListConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is ignored, and a new list is built on each call in the order that
            // Enum.GetValues returns.
            return Enum.GetValues(typeof(AudioResources)).Cast<AudioResources>().ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
