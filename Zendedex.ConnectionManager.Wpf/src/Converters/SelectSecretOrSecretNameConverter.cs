/*
 * Picks the text shown for a secret selection, either from a bulk credential value with
 * placeholder and localized fallbacks, or from the bound string with a localized fallback keyed by
 * the parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Constants = Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Core.Localization;
using MvvmCross;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class SelectSecretOrSecretNameConverter : IValueConverter
    {
        /// <summary>
        /// Resolved once from the MvvmCross container when the class is first used, so
        /// ILocalization must be registered before any binding uses this converter.
        /// </summary>
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            // Parameters containing BulkCredentialBinding expect a BulkValue: a non-null Value
            // wins, then a non-blank PlaceHolder, then the TrayIcon_newConnection text.
            if (parameter.ToString().Contains("BulkCredentialBinding"))
            {
                var obj = value as BulkValue<SecretServerCredentials, string>;
                var str = obj.Value; 
                if (str == null)
                {
                    if (string.IsNullOrWhiteSpace(obj.PlaceHolder))
                    {
                        return localization.GetText("TrayIcon_newConnection", "Value");
                    }
                    else
                    {
                        return obj.PlaceHolder;
                    }
                }
                else
                {
                    return obj.Value;
                }
            }
            else
            {
                // Blank or non-string values fall back to the parameter used as a localization
                // key; with no string parameter the result stays empty.
                if (!String.IsNullOrWhiteSpace(value as string))
                {
                    result = value as string;
                }
                else if (parameter as string != null)
                {
                    result = localization.GetText(parameter as string, "Value");                
                }

                return result;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
