// Stand-in for MvvmCross 6.4 (not served by any registry): the converter that looks a text up through the
// bound IMvxLanguageBinder, with the converter parameter as the key.
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace MvvmCross.Localization
{
    public class MvxLanguageConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var binder = value as IMvxLanguageBinder;
            if (binder == null || parameter == null)
                return null;

            return binder.GetText(parameter.ToString());
        }
    }
}
