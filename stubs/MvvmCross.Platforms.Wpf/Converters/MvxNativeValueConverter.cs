// Stand-in for MvvmCross 6.4's WPF native converters (MvvmCross.Platforms.Wpf, not served by any registry): a
// WPF IValueConverter (usable as a XAML markup extension) that hands on to a platform-neutral IMvxValueConverter.
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using MvvmCross.Converters;

namespace MvvmCross.Platforms.Wpf.Converters
{
    public class MvxNativeValueConverter : MarkupExtension, IValueConverter
    {
        private readonly IMvxValueConverter _wrapped;

        public MvxNativeValueConverter(IMvxValueConverter wrapped)
        {
            _wrapped = wrapped;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _wrapped.Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _wrapped.ConvertBack(value, targetType, parameter, culture);
        }
    }

    public class MvxNativeValueConverter<T> : MvxNativeValueConverter
        where T : IMvxValueConverter, new()
    {
        public MvxNativeValueConverter()
            : base(new T())
        {
        }
    }
}
