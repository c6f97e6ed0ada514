/*
 * Holds the outcome of converting rows: the raw rows, plus int-keyed maps of valid rows, invalid
 * rows and applied defaults.
 */
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    public interface IConversionReport
    {
        List<string[]> Rows { get; set; }
        Dictionary<int, int> ValidRows { get; set; }
        Dictionary<int, List<string>> InvalidRows { get; set; }
        Dictionary<int, List<string>> DefaultsApplied { get; set; }
    }
}
