/*
 * Maps a selection state to visibility for several named elements, where the parameter names the
 * element and the only distinction made is Deselect versus any other state.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    using Constants = Zendedex.ConnectionManager.Common.Constants;

    public class SelectionStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var paramStr = parameter as string;
            var selectedtype = (Constants.SelectionState)value;
            // SelectedPartialShowingView is shown only when deselected, and SelectedPartialView
            // only when not; their other cases fall through to Hidden, not Collapsed.
            if (selectedtype == Constants.SelectionState.Deselect && paramStr == "SelectedPartialShowingView")
            {
                return Visibility.Visible;
            }

            if (selectedtype != Constants.SelectionState.Deselect && paramStr == "SelectedPartialView")
            {
                return Visibility.Visible;
            }

            // SelectedHide and SelectedView are complementary: a selected or partly selected item
            // collapses the first and shows the second, and a deselected one does the reverse.
            if (selectedtype != Constants.SelectionState.Deselect && paramStr == "SelectedHide")
            {
                return Visibility.Collapsed;
            }

            if (selectedtype == Constants.SelectionState.Deselect && paramStr == "SelectedHide")
            {
                return Visibility.Visible;
            }

            if (selectedtype != Constants.SelectionState.Deselect && paramStr == "SelectedView")
            {
                return Visibility.Visible;
            }

            if (selectedtype == Constants.SelectionState.Deselect && paramStr == "SelectedView")
            {
                return Visibility.Collapsed;
            }

            // Reached by unknown parameters and by the unmatched partial-view cases; Hidden keeps
            // their layout space.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
