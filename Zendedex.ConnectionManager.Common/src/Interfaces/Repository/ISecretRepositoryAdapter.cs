/*
 * Defines what one connected repository offers on its tree of folders and secrets. This covers
 * create, read, update, delete, move and copy for single items and for batches, plus favorites,
 * shared secrets, connection types, search and filtered listing. Every member except ListEntities
 * returns a task. The three Refresh members are separate calls from the reads, so an
 * implementation may hold cached folders, favorites and shared secrets between them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Interfaces.Repository
{
    /// <summary>
    /// Reads and changes the folders and secrets of one connected repository (local storage or a secrets server).
    /// </summary>
    public interface ISecretRepositoryAdapter
    {
        /// <summary>
        /// Takes the stored repository record; the remaining members have no repository parameter
        /// and act on the one given here.
        /// </summary>
        Task Connect(SecretRepository repository);

        Task<SecretFolder> CreateFolder(SecretFolder folderToCreate);
        Task<Secret> CreateSecret(Secret secret);
        Task DeleteFolder(SecretFolder folder);
        Task DeleteSecret(Secret secret);

        /// <summary>
        /// Each child lookup has an overload with no folder argument beside the one taking a
        /// folder.
        /// </summary>
        Task<IEnumerable<SecretFolder>> GetChildFolders(SecretFolder folder);
        Task<IEnumerable<SecretFolder>> GetChildFolders();
        Task<IEnumerable<Secret>> GetChildSecrets(SecretFolder folder);
        Task<IEnumerable<Secret>> GetChildSecrets();
        Task<SecretFolder> GetFolder(string id);
        Task<IEnumerable<SecretFolder>> GetFolders();
        Task<Secret> GetSecret(string id);

        Task<SecretFolder> UpdateFolder(SecretFolder folder);
        Task<Secret> UpdateSecret(Secret secret);
        /// <summary>
        /// Move and copy members take the destination folder first and the item to move or copy
        /// second.
        /// </summary>
        Task<Secret> MoveSecret(SecretFolder destinationFolder, Secret secret);
        Task<SecretFolder> MoveFolder(SecretFolder destinationFolder, SecretFolder folder);

        Task RefreshFoldersCache();
        Task RefreshFavoritesCache();
        Task RefreshSharedSecretsCache();

        Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request);
        Task<IEnumerable<SecretRepositoryEntity>> GetFavorites();
        Task<SecretRepositoryEntity> FavoriteEntity(SecretRepositoryEntity entity, bool isFavorite);
        Task<Secret> CopySecret(SecretFolder destinationFolder, Secret secret);
        Task<SecretFolder> CopyFolder(SecretFolder destinationFolder, SecretFolder folder);
        /// <summary>
        /// The batch forms take sequences of SecretRepositoryEntity. All of them except DeleteItems
        /// return entities.
        /// </summary>
        Task DeleteItems(IEnumerable<SecretRepositoryEntity> items);
        Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);
        Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);
        Task<IEnumerable<SecretRepositoryEntity>> FavoriteEntities(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite);
        Task<IEnumerable<SecretRepositoryEntity>> GetSharedSecrets();
        Task<List<SecretRepositoryEntityConnectionType>> GetEntitiesConnectionTypes();
        /// <summary>
        /// Both search members share the same parameters: a parent folder, a folder and a set of
        /// text filters.
        /// </summary>
        Task<IEnumerable<SecretRepositoryEntity>> SearchEntities(SecretFolder parentFolder, SecretFolder folder, IEnumerable<string> filters);
        Task<IEnumerable<SecretRepositoryEntity>> SearchEntitiesAsync(SecretFolder parentFolder, SecretFolder folder, IEnumerable<string> filters);
        IEnumerable<SecretRepositoryEntity> ListEntities(SecretFolder folder, IEnumerable<string> filters);
        Task DeleteEntitiesMatching(SecretFolder folder, IEnumerable<string> filters);
    }
}
