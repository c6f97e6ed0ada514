/*
 * Converts setting text into typed values and turns typed setting values into display strings. The
 * main Convert runs its checks in a fixed order: booleans first, then any non-string type whose
 * text parses as an integer (checked against the enum), then named secret types. The text is left
 * as the value whenever no branch replaces it. The SecretType overload reuses the string converter
 * only to narrow an unspecified secret type.
 */
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models.Security;

namespace Zendedex.ConnectionManager.Common.Utils
{
    public static class ConverterExtensions
    {
        public static bool Convert(this string text, System.Type type, bool humanReadable, out object value)
        {
            System.Int32 intResult = default(System.Int32);
            value = text;
            var result = true;

            if (type == typeof(System.Boolean))
            {
                // Only "true" and "yes" give true. "0" and "false" give false directly, and any
                // other integer text falls through to TryParse, so "5" gives true and "abc"
                // returns false.
                var upperText = text.Trim().ToLower();

                var boolValue = upperText == "true" || upperText == "yes";

                if (boolValue || upperText == "0" || upperText == "false")
                    value = boolValue;
                else if (result = System.Int32.TryParse(text, out intResult))
                    value = intResult != 0;

                return result;
            }

            // Numeric text is taken here even for SecretType, so "1" is checked as an enum number
            // and never reaches the "RDP"/"SSH" match below.
            if (type != typeof(System.String) && (result = System.Int32.TryParse(text, out intResult)))
            {
                value = intResult;
                if (type == typeof(Credentials))
                {
                    // Stored credential numbers are remapped before the enum check: 0 stays 0, 1
                    // becomes 2, and any other number becomes 1 (for example 2 becomes 1).
                    value = intResult == 0 ? 0 : intResult == 1 ? 2 : 1;
                    type = typeof(CredentialsType);
                }

                if (type != typeof(System.Int32) && !System.Enum.IsDefined(type, value))
                    result = false;
                else if (humanReadable)
                {
                    if (type == typeof(AudioResources))
                        value = intResult == (System.Int32)AudioResources.AllowAudioOutput
                            ? "Enabled"
                            : intResult == (System.Int32)AudioResources.DisableAudio
                                ? "Disabled"
                                : "Lan Only";

                    // The text is chosen from the parsed input number, not the remapped value, so
                    // input 1 (stored as 2) shows the "tried first" message.
                    if (type == typeof(CredentialsType))
                        value = intResult == 0
                            ? "Credentials are not used"
                            : intResult == 1
                                ? "Auto-logon will be tried first if authentication fails, user would be prompted for new credentials"
                                : "Auto-logon";
                }

                return result;
            }

            if (type == typeof(SecretType))
            {
                // The match is exact and case-sensitive. Any other text, such as "rdp", leaves
                // result false and value as the text.
                if (result = text == "RDP")
                    value = SecretType.Rdp;
                else if (result = text == "SSH")
                    value = SecretType.Ssh;
            }

            return result;
        }

        public static string Description(this object value)
        {
            if (value is AudioResources)
                return (int) value == (int) AudioResources.AllowAudioOutput
                    ? "Allow audio output"
                    : (int) value == (int) AudioResources.DisableAudio
                        ? "Disable audio"
                        : "Disabled";
            if (value is bool)
                return (bool) value
                    ? "Enabled"
                    : "Disabled";
            if (value is ColorDepth)
                return ((int) value).ToString();
            var str = value.ToString();
            if (value is DesktopSize)
                return str.StartsWith("Size")
                    ? str.Substring(4).Replace("x", " x ")
                    : "Size " + str + "Size ";
            return str;
        }

        /// <summary>
        /// Only an Any type is narrowed. If the text is not recognised, Any is returned unchanged.
        /// </summary>
        public static SecretType Convert(this SecretType type, string text)
        {
            if (type == SecretType.Any && Convert(text, typeof(SecretType), false, out var result))
                return (SecretType) result;
            return type;
        }
    }
}
