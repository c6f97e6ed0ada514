using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.Core.DTO
{
    /// <summary>
    /// What a CSV folder is built from: the file (a path, or the CSV settings with their files and
    /// column mappings), the folder to fill, the access and default user of the entries, their keys
    /// and where the import reports go.
    /// </summary>
    public class CsvFolderRequest
    {
        public string CsvPath { get; set; }
        public CsvFile CsvFile { get; set; }
        public CsvSecretFolder Folder { get; set; }
        public CredentialsType Access { get; set; }
        public IImportReportsProvider ImportReports { get; set; }
        public string PasswordKey { get; set; }
        public string AccessKey { get; set; }
        public Credentials DefaultUser { get; set; }
    }
}
