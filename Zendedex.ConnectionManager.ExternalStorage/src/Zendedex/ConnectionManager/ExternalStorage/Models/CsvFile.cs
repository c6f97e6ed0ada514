/*
 * Settings for a CSV import: whether there is a header row, the header text, a string-to-int
 * column mapping, the secret type, the delimiter and a Devolutions flag.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    public class CsvFile : StorageSettings
    {
        public bool HasHeader { get; set; }
        public Dictionary<string, int> Mappings { get; set; }
        public SecretType SecretType { get; set; }
        public string Delimeter { get; set; }
        public string[] Header { get; set; }
        public bool IsDevolutionCsv { get; set; }
    }
}
