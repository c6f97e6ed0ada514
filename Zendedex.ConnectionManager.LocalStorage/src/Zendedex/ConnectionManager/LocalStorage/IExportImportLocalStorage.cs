using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Import;

namespace Zendedex.ConnectionManager.LocalStorage
{
    /// <summary>
    /// Moves secrets and folders between files or collections and the local repository.
    /// </summary>
    public interface IExportImportLocalStorage
    {
        /// <summary>
        /// The id of the local repository that imports write into.
        /// </summary>
        string LocalRepositoryId { get; }

        /// <summary>
        /// Export the source to a file.
        /// </summary>
        Task Export(string fileName, SecretRepositoryEntity source = null, ConnectionManager.LocalStorage.Models.ExportOptions options = null);

        /// <summary>
        /// Export the source to a file.
        /// </summary>
        Task Export(string fileName, IEnumerable<SecretRepositoryEntity> source, ConnectionManager.LocalStorage.Models.ExportOptions options = null);

        /// <summary>
        /// Import the contents of a file into the storage
        /// </summary>
        /// <param name="target">Parent folder to insert imported items under</param>
        Task<ImportResult> Import(string fileName, SecretFolder target = null, ConnectionManager.LocalStorage.Models.ImportOptions options = null);

        /// <summary>
        /// Import the given secrets and folders into the storage
        /// </summary>
        Task<ImportResult> Import(IEnumerable<Secret> secrets, IEnumerable<SecretFolder> folders = null, SecretFolder target = null, bool append = false);

        /// <summary>
        /// Writes the local storage's data file after changes made through the content manager.
        /// </summary>
        Task UpdateSecretsFile();
    }
}
