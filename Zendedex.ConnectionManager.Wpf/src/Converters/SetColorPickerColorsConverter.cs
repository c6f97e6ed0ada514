/*
 * Builds the palette offered by an Xceed color picker, ignoring the bound value: hue steps at
 * several brightness and saturation levels, then a row of greys.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class SetColorPickerColorsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObservableCollection<ColorItem> result = new ObservableCollection<ColorItem>();
            // max takes 255, 191, 127 and 63, and min steps by 64 below each, giving ten pairs;
            // hue i runs 0, 30, 60, 120, 180, 240, 270, 330, so 80 colours in all.
            for (int max = 255; max > 60; max -= 64)
                for (int min = 0; min < max; min += 64)
                    for (int i = 0; i < 360; i += ((i < 60) || (i == 240)) ? 30 : 60)
                    {

                        // x ramps between 0 and 60 across each hue segment, then is scaled into
                        // min..max; e.g. i=30 with max 255, min 0 gives 30*255/60 = 127.5, stored
                        // as 127.
                        double x = ((i % 121) > 61) ? ((121 - (i % 121)) % 61) : (i % 61);
                        x = x * (max - min) / 60 + min;
                        byte r = (byte)((i < 60) ? max
                                       : (i < 120) ? x
                                       : (i < 240) ? min
                                       : (i < 300) ? x
                                       : max);
                        byte g = (byte)((i < 60) ? x
                                       : (i < 180) ? max
                                       : (i < 240) ? x
                                       : min);
                        byte b = (byte)((i < 120) ? min
                                       : (i < 180) ? x
                                       : (i < 300) ? max
                                       : x);
                        Color v1 = System.Windows.Media.Color.FromRgb(r, g, b);
                        result.Add(new ColorItem(v1, ""));
                    }
            // Greys step down by 40 with two adjustments: after 135 the counter jumps to 168, and
            // 8 becomes 0, giving 255, 215, 175, 135, 128, 88, 48 and 0.
            for (int rgb = 255; rgb >= 0; rgb -= 40)
            {
                if (rgb == 8)
                {
                    rgb = 0;
                }
                Color v2 = System.Windows.Media.Color.FromRgb((byte)rgb, (byte)rgb, (byte)rgb);
                result.Add(new ColorItem(v2, ""));
                if (rgb == 135)
                {
                    rgb = 168;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
