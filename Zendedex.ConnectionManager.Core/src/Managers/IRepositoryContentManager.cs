/*
 * Creates, duplicates, edits, moves, copies and deletes secrets and folders in a repository. It
 * also imports a file of a given type into a folder and lists the secrets in a folder.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IRepositoryContentManager
    {
        /// <summary>
        /// There are two ways to create a secret: from a repository and destination folder, or from
        /// a prepared Secret object.
        /// </summary>
        Task<Secret> CreateSecret(SecretRepository repository, SecretFolder destinationFolder);
        Task<Secret> CreateSecret(Secret secret);
        Task<Secret> DuplicateSecret(Secret secret);
        Task DeleteItems(IEnumerable<SecretRepositoryEntity> items);
        Task<List<SecretRepositoryEntity>> EditItems(
            List<SecretRepositoryEntity> items);

        /// <summary>
        /// Move and copy both take the destination folder first and return the entities that result
        /// from the operation.
        /// </summary>
        Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder,
            IEnumerable<SecretRepositoryEntity> items);

        Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder,
            IEnumerable<SecretRepositoryEntity> items);

        Task<SecretFolder> CreateFolder(SecretFolder folder);
        Task<SecretFolder> EditFolder(SecretFolder folder);
        Task ImportFile(SecretFolder target, ImportFileType type);

        Task<List<Secret>> GetSecretsInFolder(SecretFolder folder);
    }
}
