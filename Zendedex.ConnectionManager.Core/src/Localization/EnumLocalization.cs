/*
 * Builds two lookup tables once at construction, one from each TEnum value to its localized text
 * and one back again. Each conversion after that is a single dictionary read.
 */
using System;
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Core.Localization
{
    public class EnumLocalization<TEnum> : IEnumLocalization<TEnum> where TEnum : struct
    {
        private Dictionary<string, TEnum> stringToEnumMap = new Dictionary<string, TEnum>();
        private Dictionary<TEnum, string> enumToStringMap = new Dictionary<TEnum, string>();
        
        public EnumLocalization(ILocalization localization)
        {
            foreach(var value in Enum.GetValues(typeof(TEnum)))
            {
                var enumValue = (TEnum)value;
                var stringValue = localization.GetEnumText<TEnum>(enumValue);
                // If two values localize to the same text, the later value overwrites this reverse
                // entry, so that text maps back to the later value.
                stringToEnumMap[stringValue] = enumValue;
                enumToStringMap[enumValue] = stringValue;
            }
        }

        public TEnum LocalizedStringToValue(string text)
        {
            // Throws KeyNotFoundException for any text that is not in the table.
            return stringToEnumMap[text];
        }

        public string ValueToLocalizedString(TEnum value)
        {
            return enumToStringMap[value];
        }
    }
}
