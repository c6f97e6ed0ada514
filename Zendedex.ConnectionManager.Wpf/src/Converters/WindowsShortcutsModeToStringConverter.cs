/*
 * Localized text for Windows shortcuts mode values, with all behaviour inherited from
 * EnumToLocalizedStringConverter.
 */
namespace Zendedex.ConnectionManager.Wpf.Converters
{
    using Constants = Zendedex.ConnectionManager.Common.Constants;

    public class WindowsShortcutsModeToStringConverter : EnumToLocalizedStringConverter<Constants.WindowsShortcutsMode>
    {
    }
}
