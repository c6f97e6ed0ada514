using System;
using System.IO;
using System.Text.RegularExpressions;

namespace App.Import
{
    /// <summary>
    /// Implements a simple .rdp file parser. Given a reader wrapping a valid .rdp file it will output
    /// the file's settings as a <see cref="RdpConnectionRecord"/>.
    /// </summary>
    internal sealed class RdcManFileReader : ITextRecordReader<RdpConnectionRecord>
    {
        private RdpConnectionRecord _context;

        /// <summary>
        /// Loads the text representing an .rdp file and parses it into a context.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Load(TextReader reader)
        {
            // Each Load starts a fresh record, so one file yields exactly one record.
            _context = new RdpConnectionRecord();
            string fileData = reader.ReadToEnd();

            // Empty lines are dropped, so blank lines in the file are never matched.
            string[] lines = fileData.Split(new string[] { StringTable.GetString(1814) }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var item in lines)
            {
                // The same pattern and options are rebuilt for every line, so each line is matched
                // on its own.
                string pattern = StringTable.GetString(1819);
                RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline;
                Regex r = new Regex(pattern, options);

                if (r.IsMatch(item))
                {
                    Match m = r.Match(item);
                    // Values are taken from named groups in the pattern. Renaming a group requires
                    // changing these lookups too.
                    string value = m.Groups[StringTable.GetString(1898)].Value;
                    string propertyName = m.Groups[StringTable.GetString(1909)].Value;
                    // When a property appears more than once, the last line wins.
                    if (propertyName == StringTable.GetString(1918))
                    {
                        _context.FullAddress = value;
                    }
                    else if (propertyName == StringTable.GetString(1943))
                    {
                        _context.Username = value;
                    }
                    else if (propertyName == StringTable.GetString(1960))
                    {
                        _context.Password = value;
                    }
                    else if (propertyName == StringTable.GetString(1983))
                    {
                        // A non-numeric width or height becomes 0 instead of throwing.
                        _context.DesktopWidth = int.TryParse(value, out int Width) ? Width : 0;
                    }
                    else if (propertyName == StringTable.GetString(2008))
                    {
                        _context.DesktopHeight = int.TryParse(value, out int Height) ? Height : 0;
                    }
                    else if (propertyName == StringTable.GetString(2035))
                    {
                        // int.Parse throws FormatException on non-numeric text, which aborts the
                        // whole Load. The enum cast accepts numbers with no defined member.
                        _context.SessionBPP = (RdpConnectionRecord.SessionBitsPerPixel)int.Parse(value);
                    }
                    else if (propertyName == StringTable.GetString(2058))
                    {
                        _context.RedirectClipboards = int.Parse(value);
                    }
                    else if (propertyName == StringTable.GetString(2093))
                    {
                        _context.RedirectDrives = int.Parse(value);
                    }
                    else if (propertyName == StringTable.GetString(2122))
                    {
                        _context.RedirectPrinters = int.Parse(value);
                    }
                    else if (propertyName == StringTable.GetString(2155))
                    {
                        _context.RedirectSmartCards = int.Parse(value);
                    }
                    else if (propertyName == StringTable.GetString(2192))
                    {
                        _context.AudioMode = (RdpConnectionRecord.AudioModeOption)int.Parse(value);
                    }
                    else if (propertyName == StringTable.GetString(2211))
                    {
                        _context.AudioCaptureMode = int.Parse(value);
                    }
                }
            }
        }

        /// <summary>
        /// Attempt to destructure the data using the current state of the Reader.
        /// Returns a boolean indicating whether or not the operation succeeded.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>True when data is available</returns>
        public bool TryRead(out RdpConnectionRecord data)
        {
            // Returns the record from the last Load once. Later calls, or calls before any Load,
            // return false with data set to null.
            data = _context;
            _context = null;
            return data != null;
        }
    }
}
