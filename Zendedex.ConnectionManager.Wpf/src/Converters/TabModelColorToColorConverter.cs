/*
 * Turns a tab's colour setting into a brush from application resources: parameter TabImage selects
 * the plain Tab brushes, any other parameter, including null, the Highlighted ones.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Zendedex.ConnectionManager.Core.Constants;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class TabModelColorToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null stays null, so the target gets no brush rather than the transparent default.
            if (value == null)
            {
                return null;
            }
            string rectParam = parameter as string;
            // Colours without a case in either switch keep this transparent brush.
            SolidColorBrush result = new SolidColorBrush(Colors.Transparent);
            // The cast throws when the value is not a TabModelColor.
            TabModelColor color = (TabModelColor)value;
            if (rectParam != null && rectParam == "TabImage")
            {
                switch (color)
                {
                    case TabModelColor.Red:
                        // TryFindResource returns null for a missing key, so the result can then
                        // be null instead of transparent; a resource of another type makes the
                        // cast throw.
                        result = (SolidColorBrush)Application.Current.TryFindResource("TabRed");
                        break;
                    case TabModelColor.Green:
                        result = (SolidColorBrush)Application.Current.TryFindResource("TabGreen");
                        break;
                    case TabModelColor.Blue:
                        result = (SolidColorBrush)Application.Current.TryFindResource("TabBlue");
                        break;
                    case TabModelColor.Orange:
                        result = (SolidColorBrush)Application.Current.TryFindResource("TabOrange");
                        break;
                }
            }
            else
            {
                switch (color)
                {
                    case TabModelColor.Red:
                        result = (SolidColorBrush)Application.Current.TryFindResource("TabRedHighlighted");
                        break;
                    case TabModelColor.Green:
                        result = (SolidColorBrush)Application.Current.TryFindResource("TabGreenHighlighted");
                        break;
                    case TabModelColor.Blue:
                        result = (SolidColorBrush)Application.Current.TryFindResource("TabBlueHighlighted");
                        break;
                    case TabModelColor.Orange:
                        result = (SolidColorBrush)Application.Current.TryFindResource("TabOrangeHighlighted");
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
