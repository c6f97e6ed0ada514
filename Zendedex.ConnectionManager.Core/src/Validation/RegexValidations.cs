/*
 * Builds the regular expressions used to check host names, ports, pin codes and local storage
 * passwords, and compiles the host patterns once in the static constructor. IsValidHostName reads
 * those compiled host groups, so it relies on the constructor having filled every slot.
 */
using System.Text.RegularExpressions;

namespace Zendedex.ConnectionManager.Core.Validation
{
    //inspired by https://stackoverflow.com/a/11412829/8451735
    //host port regex https://regex101.com/r/rX2tZ9/6 (C# flavor)
    //pin code regex + port - [0-9\\s]{4,8}(?![^:])((:)(?=([0-9]{1,5}){1}$)([0-9]{1,5}){1}|)
    public static class RegexValidations
    {
        /// <summary>
        /// Matches one to five digits; the numeric value of the port is not range checked.
        /// </summary>
        public static string PortExpression = @"([0-9]{1,5}){1}";
        // A local storage password needs a digit, a letter and a character that is neither.
        public static string PasswordNumberExpression = @"[0-9]";
        public static string PasswordLetterExpression = @"[A-Za-z]";
        public static string PasswordSpecialCharacterExpression = @"[^A-Za-z0-9]";

        /// <summary>
        /// Three groups whose sizes 2, 3 and 1 must equal the pattern counts in the static
        /// constructor's rows; in each group the first regex selects the group and the rest must
        /// all match.
        /// </summary>
        public static Regex[][] HostExpressions = new Regex[][] { new Regex[2], new Regex[3], new Regex[1] };
        /// <summary>
        /// Static field initializers run in textual order, so PortExpression must stay declared
        /// above this line; accepts 4 to 8 digits or spaces, then either the end of the text or a
        /// colon and 1 to 5 digits ending it.
        /// </summary>
        public static string PinCodeExpression = @"[0-9\s]{4,8}(?![^:])((:)(?=" + PortExpression + @"$)" + PortExpression + @"|)";
        public static Regex PortRegExpression;
        static RegexValidations()
        {
            var alphaNumeric = @"a-zA-Z0-9";
            var alpha = @"a-zA-Z";
            var numeric = @"0-9";
            var hyphen = @"\-";
            var all = @".";
            // As in the pin code expression: the host's last character, then an optional ":port".
            var portCaptureExpression = @"[" + alphaNumeric + @"](?![^:])((:)(?=" + PortExpression + @"$)" + PortExpression + @"|)";
            var ipsToRegexes = new[]
            {
                new[] { @"\[(^(?::[$])?(?:[" + alphaNumeric + @"](?:[" + alphaNumeric + hyphen + @"]{0,61}[" + alphaNumeric + @"])?\.)+[" + alpha + @"]{2,6}$)(?:\])(?='[:" + numeric + @"]')?", @"(?!^[\[$])" },
                new[] { @"[" + alphaNumeric + @"]", @"(?![^" + alpha + @"]{6,})(?![^" + alpha + @"]{6,}$)(?![^" + alpha + numeric + @"])", portCaptureExpression },
                new[] { @"[" + all + @"]{1,253}" }
            };

            PortRegExpression = new Regex(PortExpression, RegexOptions.Compiled | RegexOptions.IgnoreCase);

            for (var firstArrayIndex = 0; firstArrayIndex < 3; firstArrayIndex++)
            {
                for (int i = 0, length = ipsToRegexes[firstArrayIndex].Length; i < length; i++)
                {
                    HostExpressions[firstArrayIndex][i] = new Regex(ipsToRegexes[firstArrayIndex][i].Replace("{HYPHEN}", hyphen).Replace("{ALPHANUMERIC}", alphaNumeric).Replace("{ALS}", alpha).Replace("{NUMERIC}", numeric), RegexOptions.Compiled | RegexOptions.IgnoreCase);
                }
            }
        }

        public static bool IsValidHostName(string hostName)
        {
            // Null is refused and the length is capped at 255 characters.
            if (hostName == null || hostName.Length >= 256)
            {
                return false;
            }

            // Groups are tried in order and the first whose selector matches anywhere decides,
            // e.g. "host:8080" skips group 0 because it has no "[", is selected by group 1's
            // alphanumeric regex, and passes its port check since "t" is followed by ":8080" at
            // the end.
            for (var firstArrayIndex = 0; firstArrayIndex < 3; firstArrayIndex++)
            {
                MatchCollection matches = HostExpressions[firstArrayIndex][0].Matches(hostName);
                if (matches.Count > 0)
                {
                    for (int secondArray = 1, len = HostExpressions[firstArrayIndex].Length; secondArray < len; secondArray++)
                    {
                        if (HostExpressions[firstArrayIndex][secondArray].Matches(hostName).Count == 0)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
