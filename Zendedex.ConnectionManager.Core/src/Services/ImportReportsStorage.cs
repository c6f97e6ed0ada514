using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models.Import;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.Core.Services
{
    /// <summary>
    /// Keeps the reports of an import in memory (when no report files are asked for): the content
    /// read and the import's result, as failed and as defaults report.
    /// </summary>
    internal sealed class ImportReportsStorage : IImportReportsProvider
    {
        public PasswordProtection PasswordProtection { get; } = new PasswordProtection();

        public List<(string FilePath, IExternalStorageContent Content, ImportResult Result)> FailedImportReports { get; } =
            new List<(string, IExternalStorageContent, ImportResult)>();

        public List<(string FilePath, IExternalStorageContent Content, ImportResult Result)> DefaultsReports { get; } =
            new List<(string, IExternalStorageContent, ImportResult)>();

        public Task CreateFailedImportReport(string filePath, CsvFile storageSettings, IExternalStorageContent contentWithReport, ImportResult importResult)
        {
            FailedImportReports.Add((filePath, contentWithReport, importResult));
            return Task.CompletedTask;
        }

        public Task CreateDefaultsReport(string filePath, CsvFile storageSettings, IExternalStorageContent contentWithReport, ImportResult importResult)
        {
            DefaultsReports.Add((filePath, contentWithReport, importResult));
            return Task.CompletedTask;
        }
    }
}
