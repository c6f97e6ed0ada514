using Constants = Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Captions come from the shared localized-enum base.
    /// </summary>
    public class WindowsShortcutsModeToStringConverter : EnumToLocalizedStringConverter<Constants.WindowsShortcutsMode>
    {
    }
}
