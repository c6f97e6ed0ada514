/*
 * Shows one of two alternative areas depending on whether the bound value is a session view model.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class SessionViewModelToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility result = Visibility.Collapsed;

            var paramStr = parameter as string;
            // With parameter SessionView the element is visible only for an ISessionViewModel;
            // with any other parameter, including null, it is visible only for anything else, so
            // exactly one of the pair shows.
            var isShowingSession = paramStr == "SessionView";

            if (value is ISessionViewModel && isShowingSession)
            {
                return Visibility.Visible;
            }
            else if (!isShowingSession && !(value is ISessionViewModel))
            {
                return Visibility.Visible;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
