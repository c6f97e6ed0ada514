/*
 * Converts an enum value to its localized text and converts such text back to the value.
 */
namespace Zendedex.ConnectionManager.Core.Localization
{
    public interface IEnumLocalization<TEnum> where TEnum : struct
    {
        string ValueToLocalizedString(TEnum value);
        TEnum LocalizedStringToValue(string value);
    }
}
