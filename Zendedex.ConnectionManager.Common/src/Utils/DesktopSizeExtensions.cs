/*
 * Maps desktop sizes to and from enum member names built as prefix, width, delimiter, height. For
 * example, 1024 and 768 give "Size1024x768". Auto reads as zero in both directions. Any other name
 * without the delimiter or a valid number throws ArgumentOutOfRangeException.
 */
using System;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Utils
{
    public static class DesktopSizeExtensions
    {
        private const string DESCRIPTION_PREFIX = "Size";
        private const string DESCRIPTION_DELIMITER = "x";
       

        public static bool TryParseDesktopWidth(int width, int hight, out DesktopSize desktopSize)
        {
            return Enum.TryParse(string.Format("{0}{1}{2}{3}", DESCRIPTION_PREFIX, width, DESCRIPTION_DELIMITER, hight), out desktopSize);
        }

        public static int GetDesktopWidth(this DesktopSize desktopSize)
        {
            if (desktopSize == DesktopSize.Auto)
            {
                return 0;
            }
            // Width is the text between the prefix and the first "x", so "Size1024x768" gives
            // 1024.
            var numberStr = desktopSize.ToString().Substring(DESCRIPTION_PREFIX.Length);
            var splitterPosition = numberStr.IndexOf(DESCRIPTION_DELIMITER);
            int value;
            if (splitterPosition == -1 ||
                !Int32.TryParse(numberStr.Substring(0, splitterPosition), out value))
            {
                throw new ArgumentOutOfRangeException("desktopSize");
            }

            return value;
        }

        public static int GetDesktopHeight(this DesktopSize desktopSize)
        {
            if (desktopSize == DesktopSize.Auto)
            {
                return 0;
            }
            // The prefix contains no "x", so searching the full name finds the same delimiter
            // position the width uses.
            var numberStr = desktopSize.ToString();
            var splitterPosition = numberStr.IndexOf(DESCRIPTION_DELIMITER);
            int value;

            if (splitterPosition == -1 ||
                !Int32.TryParse(numberStr.Substring(splitterPosition + 1), out value))
            {
                throw new ArgumentOutOfRangeException("desktopSize");
            }

            return value;
        }
    }
}
