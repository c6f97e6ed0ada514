/*
 * Localized text for time range values; all behaviour comes from EnumToLocalizedStringConverter.
 */
namespace Zendedex.ConnectionManager.Wpf.Converters
{
    using Constants = Common.Constants;

    public class TimeRangeToStringConverter : EnumToLocalizedStringConverter<Constants.TimeRange>
    {

    }
}
