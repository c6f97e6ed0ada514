using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// The import reports looked up for CSV settings; the report repeats the imported file's header
    /// when it had one.
    /// </summary>
    internal sealed class CsvFileReport : CsvReportBase<CsvFile>
    {
        protected override string[] GetHeader(CsvFile storageSettings)
        {
            return storageSettings != null && storageSettings.HasHeader ? storageSettings.Header : null;
        }
    }
}
