/*
 * Writes reports after an import, one for failed records and one for applied defaults, each from
 * the content and ImportResult to a file path.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models.Import;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    public interface IImportReportsProvider
    {
        /// <summary>
        /// Both report methods take a CsvFile as settings, not the general StorageSettings.
        /// </summary>
        Task CreateFailedImportReport(string filePath, CsvFile storageSettings, IExternalStorageContent contentWithReport, ImportResult importResult);
        Task CreateDefaultsReport(string filePath, CsvFile storageSettings, IExternalStorageContent contentWithReport, ImportResult importResult);

        /// <summary>
        /// Makes the access key of the entries an import writes (BuildSecretService).
        /// </summary>
        PasswordProtection PasswordProtection { get; }
    }
}
