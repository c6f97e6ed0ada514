/*
 * Turns a bound language binder into display text: with the parameter GeneralQuickTipVersion it
 * takes the GeneralQuickTip text and puts this assembly's version in place of !!Value, otherwise
 * it takes the AboutDialog text with that placeholder removed.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using MvvmCross.Localization;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class AboutDialogTextSourceToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var service = value as IMvxLanguageBinder;
            
            var str = string.Empty;
            // Any parameter other than this exact string, including null, falls through to the
            // AboutDialog text.
            if (parameter as string == "GeneralQuickTipVersion")
            {
                str = service.GetText("GeneralQuickTip").Replace("!!Value", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
            else
            {
                str = service.GetText("AboutDialog").Replace("!!Value", string.Empty);
            }

            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
