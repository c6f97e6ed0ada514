/*
 * Maps a selection state to a three-state check box value: Selected gives true, SelectedPartial
 * gives null so the box shows as indeterminate, and any other state gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    using Constants = Zendedex.ConnectionManager.Common.Constants;

    public class SelectionStateToCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedtype = (Constants.SelectionState)value;
            if (selectedtype == Constants.SelectionState.Selected)
            {
                return true;
            }

            if (selectedtype == Constants.SelectionState.SelectedPartial)
            {
                return null;
            }

            return false;
        }

        /// <summary>
        /// The check value is returned unchanged and is not mapped back to a selection state.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
