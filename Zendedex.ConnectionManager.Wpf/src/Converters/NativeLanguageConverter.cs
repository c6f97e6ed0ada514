/*
 * Wraps the MvvmCross language converter for use as a WPF value converter.
 */
using MvvmCross.Localization;
using MvvmCross.Platforms.Wpf.Converters;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
	public class NativeLanguageConverter : MvxNativeValueConverter<MvxLanguageConverter>
	{
	}
}
