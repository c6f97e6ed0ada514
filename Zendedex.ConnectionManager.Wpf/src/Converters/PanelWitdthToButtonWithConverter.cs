using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Panel width to button with converter
    /// </summary>
    public class PanelWitdthToButtonWithConverter : IValueConverter
    {
        /// <summary>
        /// Get width of panel
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double width = 0;

            // The value must be a boxed double, or the cast throws.
            var panelDefaultWitdh = (double)value;
            // The parameter must be a numeric string parsed with the current thread culture. A
            // null or non-numeric parameter throws.
            var settingsPanelDefaultWidth = double.Parse(parameter as string);

            // Both widths must be positive, otherwise 0 is returned. A negative difference, such
            // as 200 - 300 = -100, is passed through unchanged.
            if (panelDefaultWitdh > 0 && settingsPanelDefaultWidth > 0)
            {
                //Auto adjust to screen resolution/scaling changes
                width = panelDefaultWitdh - settingsPanelDefaultWidth;
            }

            return width;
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
