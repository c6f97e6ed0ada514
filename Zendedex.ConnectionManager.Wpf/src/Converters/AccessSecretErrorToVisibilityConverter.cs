/*
 * Maps an AccessSecretError value to a Visibility, so that a view element appears only for one
 * kind of error. The binding's ConverterParameter string chooses that kind. Convert returns
 * Visible when the value and the parameter name the same case, and Hidden otherwise. ConvertBack
 * passes the value through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Zendedex.ConnectionManager.SecretServer.Constants;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class AccessSecretErrorToVisibilityConverter : IValueConverter
    {
        public AccessSecretErrorToVisibilityConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden rather than Collapsed, so the element keeps its layout space while it is not
            // shown.
            var retVal = Visibility.Hidden;
            // A null ConverterParameter makes this ToString call throw, so every binding must
            // supply one.
            var stringParam = parameter.ToString();
            var accessSecretError = (AccessSecretError)value;
            // Not every parameter string matches its enum name: SetupCheckoutError pairs with
            // "UnsupportedSetup" and InvalidFirstInPath pairs with "SecretIsNotIpOrMachine". For
            // example, SecretNotFound with the parameter "SSAccessDenied" yields Hidden.
            if ((accessSecretError == AccessSecretError.SecretNotFound && stringParam == "SecretNotFound") ||
                (accessSecretError == AccessSecretError.SSAccessDenied && stringParam == "SSAccessDenied") ||
                (accessSecretError == AccessSecretError.SetupCheckoutError && stringParam == "UnsupportedSetup") ||
                (accessSecretError == AccessSecretError.UnharvestedMachine && stringParam == "UnharvestedMachine") ||
                (accessSecretError == AccessSecretError.PlatformsNotFound && stringParam == "PlatformsNotFound") ||
                (accessSecretError == AccessSecretError.InvalidFirstInPath && stringParam == "SecretIsNotIpOrMachine") ||
                (accessSecretError == AccessSecretError.MachineDatabaseUnavailable && stringParam == "MachineDatabaseUnavailable") ||
                (accessSecretError == AccessSecretError.SecretDatabaseInaccessible && stringParam == "SecretDatabaseInaccessible") ||
                (accessSecretError == AccessSecretError.Multiple && stringParam == "Multiple"))
            {
                retVal = Visibility.Visible;
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
