/*
 * Stores local files as UTF-8 text, either plain or Base64-wrapped. WriteContent encodes through
 * ToBase64Encoding before the plain write, so such a file is read back with ReadAllText followed
 * by FromBase64Encoding.
 */
using System;
using System.IO;
using System.Text;

namespace App.LocalStorage
{
    /// <summary>
    /// Reads and writes the local storage's files. WriteContent writes the text Base64-encoded
    /// (read back with FromBase64Encoding).
    /// </summary>
    internal static class SettingsFile
    {
        public static string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath, Encoding.UTF8);
        }

        public static void WriteAllText(string filePath, string text)
        {
            File.WriteAllText(filePath, text, Encoding.UTF8);
        }

        public static void WriteContent(string filePath, string text)
        {
            WriteAllText(filePath, text.ToBase64Encoding());
        }

        /// <summary>
        /// For example, "hi" becomes the UTF-8 bytes 68 69 and then "aGk=". UTF-8 is used in both
        /// directions, so non-ASCII text round-trips.
        /// </summary>
        public static string ToBase64Encoding(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Throws FormatException when the text is not valid Base64, for example a file written
        /// with WriteAllText instead of WriteContent.
        /// </summary>
        public static string FromBase64Encoding(this string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
