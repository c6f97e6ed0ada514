/*
 * Turns ColorDepth values into localized text through the shared generic enum converter.
 */
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ColorDepthToStringConverter : EnumToLocalizedStringConverter<ColorDepth>
    {
    }
}
