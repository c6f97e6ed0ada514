// Stand-in for MvvmCross 6.4 (not served by any registry): the platform-neutral value converter.
using System;
using System.Globalization;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter : IMvxValueConverter
    {
        /// <summary>
        /// Convert passes the value through and ConvertBack throws, where MvvmCross's base returns
        /// MvxBindingConstant.UnsetValue from both.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(GetType().Name + " does not convert back");
        }
    }
}
