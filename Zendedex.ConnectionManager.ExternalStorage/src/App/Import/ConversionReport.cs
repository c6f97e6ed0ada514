/*
 * Holds the result of an import: the converted entities and failure count, plus every raw row and
 * which of those rows converted, failed or used defaults.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.ExternalStorage;

namespace App.Import
{
    class ConversionReport : StorageContent, IConversionReport
    {
        public List<string[]> Rows { get; set; }
        public Dictionary<int, int> ValidRows { get; set; }
        public Dictionary<int, List<string>> InvalidRows { get; set; }
        public Dictionary<int, List<string>> DefaultsApplied { get; set; }
    }
}
