using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// The external storage provider. Resolve the storage type
    /// </summary>
    public interface IExternalStorageProvider
    {
        /// <summary>
        /// Resolve storage from storage type
        /// </summary>
        /// <param name="settings">The settings of the storage to open</param>
        /// <returns>The open storage file</returns>
        IExternalStorage OpenStorage<TStorageSettings>(TStorageSettings settings) where TStorageSettings : StorageSettings;

        /// <summary>
        /// Looks up the report provider that corresponds to the given storage settings.
        /// </summary>
        IImportReportsProvider FindReportForImport<TStorageSettings>(TStorageSettings settings) where TStorageSettings : StorageSettings;
    }
}
