using System;
using System.Globalization;
using System.Windows.Data;
using MvvmCross;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Shows an enum value as its localized text and reads the text back as the value, through the
    /// core's enum localization.
    /// </summary>
    public class EnumToLocalizedStringConverter<TEnum> : IValueConverter where TEnum : struct
    {
        private readonly IEnumLocalization<TEnum> enumLocalization;

        public EnumToLocalizedStringConverter()
        {
            enumLocalization = Mvx.IoCProvider.GetSingleton<ILocalization>().GetEnumLocalization<TEnum>();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TEnum enumValue ? enumLocalization.ValueToLocalizedString(enumValue) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? (object)enumLocalization.LocalizedStringToValue(text) : value;
        }
    }
}
