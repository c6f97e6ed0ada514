/*
 * Shows an element only when the bound Credentials' type matches the enum member named by the
 * converter parameter, and collapses it otherwise. A null value matches only the parameter "None",
 * so an element can appear when no credentials are set. Without a parameter the result is
 * Collapsed.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Zendedex.ConnectionManager.Common.Models.Security;
using System.Windows;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    internal class CredentialsToVisibilityConverter : IValueConverter
        {
        public CredentialsToVisibilityConverter()
        {
            //do nothin
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collapse = Visibility.Collapsed;

            if (parameter == null)
                return collapse;

            var param = parameter as string;
            var val = value as Credentials;

            if (val != null)
            {
                // The parameter is parsed against the runtime type of CredentialsType, so it must
                // be an exact member name of that enum; an unknown name throws.
                if (Enum.Parse(val.CredentialsType.GetType(), param).Equals(val.CredentialsType))
                {
                    return Visibility.Visible;
                }

                return collapse;
            }

            if (value == null && param == "None") return Visibility.Visible;

            return collapse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
