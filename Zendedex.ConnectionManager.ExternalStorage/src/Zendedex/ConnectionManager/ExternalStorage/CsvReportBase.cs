using CsvHelper;
using CsvHelper.Configuration;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models.Import;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Writes the import reports as CSV files beside the imported file: the rows that failed and the
    /// rows that had defaults applied, each row followed by its messages. A report with no rows is
    /// not written, and its path in the import result stays unset.
    /// </summary>
    internal abstract class CsvReportBase<TStorageSettings> : IImportReportsProvider
        where TStorageSettings : StorageSettings
    {
        private const string FailedReportSuffix = "_failed.csv";
        private const string DefaultsReportSuffix = "_defaults.csv";

        public PasswordProtection PasswordProtection { get; } = new PasswordProtection();

        /// <summary>
        /// Header row of the report, or null to write none.
        /// </summary>
        protected abstract string[] GetHeader(CsvFile storageSettings);

        public async Task CreateFailedImportReport(string filePath, CsvFile storageSettings, IExternalStorageContent contentWithReport, ImportResult importResult)
        {
            // Rows that could not be read from the file, then secrets the import rejected.
            var lines = GetReportLines(contentWithReport as IConversionReport, r => r.InvalidRows);
            if (importResult?.ImportResults != null)
            {
                lines.AddRange(importResult.ImportResults.Where(r => r.Count > 0).Select(r => r.ToArray()));
            }

            var path = await WriteReport(filePath, FailedReportSuffix, storageSettings, lines).ConfigureAwait(false);
            if (path != null)
            {
                importResult.PathToFailed = path;
            }
        }

        public async Task CreateDefaultsReport(string filePath, CsvFile storageSettings, IExternalStorageContent contentWithReport, ImportResult importResult)
        {
            var lines = GetReportLines(contentWithReport as IConversionReport, r => r.DefaultsApplied);

            var path = await WriteReport(filePath, DefaultsReportSuffix, storageSettings, lines).ConfigureAwait(false);
            if (path != null)
            {
                importResult.PathToDefaults = path;
            }
        }

        private static List<string[]> GetReportLines(IConversionReport report, System.Func<IConversionReport, Dictionary<int, List<string>>> messages)
        {
            var lines = new List<string[]>();
            var rowMessages = report == null ? null : messages(report);
            if (rowMessages == null)
            {
                return lines;
            }

            // Keys are row indexes into Rows, so each line is the source row plus its messages.
            foreach (var entry in rowMessages.OrderBy(e => e.Key))
            {
                var row = report.Rows != null && entry.Key < report.Rows.Count ? report.Rows[entry.Key] : new string[0];
                lines.Add(row.Concat(entry.Value ?? new List<string>()).ToArray());
            }

            return lines;
        }

        private async Task<string> WriteReport(string filePath, string suffix, CsvFile storageSettings, List<string[]> lines)
        {
            if (lines.Count == 0)
            {
                return null;
            }

            var path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filePath)),
                Path.GetFileNameWithoutExtension(filePath) + suffix);

            var config = new CsvConfiguration(CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(storageSettings?.Delimeter))
            {
                config.Delimiter = storageSettings.Delimeter;
            }

            using (var writer = new StreamWriter(path))
            using (var csv = new CsvWriter(writer, config))
            {
                var header = GetHeader(storageSettings);
                if (header != null)
                {
                    await WriteLine(csv, header).ConfigureAwait(false);
                }

                foreach (var line in lines)
                {
                    await WriteLine(csv, line).ConfigureAwait(false);
                }
            }

            return path;
        }

        private static async Task WriteLine(CsvWriter csv, string[] line)
        {
            foreach (var field in line)
            {
                csv.WriteField(field);
            }

            await csv.NextRecordAsync().ConfigureAwait(false);
        }
    }
}
