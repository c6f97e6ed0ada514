/*
 * Declares the contract for a store of secret repositories, folders, secrets, recent secrets,
 * favourites and user settings. Lifecycle members (Create, Load, Unload, IsLoaded, Save) sit
 * beside members that query, add, update, move, copy and delete the shared model types.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.LocalStorage
{
    /// <summary>
    /// In-memory store for repositories, folders, secrets, recent entries and favourites. Getters
    /// return copies, so changes take effect only through the update methods.
    /// </summary>
    public interface ILocalStorage
    {
        /// <summary>
        /// The optional name defaults to null, so callers may call Create() with no arguments.
        /// </summary>
        void Create(string localRepositoryName = null);

        void Load();

        void Unload();

        bool IsLoaded { get; }

        /// <summary>
        /// Writes in the background. Callers get no signal when the write finishes or fails.
        /// </summary>
        void Save();

        string LocalRepositoryId { get; }

        /// <summary>
        /// One of three GetRepositories overloads: this one has no filter, one filters by
        /// repository type, and one takes a request object and returns a result wrapper.
        /// </summary>
        IEnumerable<SecretRepository> GetRepositories();

        SecretRepository AddRepository(SecretRepository repositoryToAdd);

        Secret AddSecret(Secret entity);

        SecretFolder AddFolder(SecretFolder folderToCreate);

        void DeleteSecret(Secret entity);

        void DeleteFolder(SecretFolder entity);

        /// <summary>
        /// The Get lookups for secrets, folders and repositories all take a string id.
        /// </summary>
        Secret GetSecret(string id);

        SecretFolder GetFolder(string id);

        SecretRepository GetRepository(string id);

        bool ContainsRepository(string id);

        void UpdateUserSettings(UserSettings settings);

        UserSettings GetUserSettings();

        /// <summary>
        /// Both clearing members return nothing, so callers get no count of what was cleared.
        /// </summary>
        void ClearAllSecretsCredentials();

        void ClearAllSecretServerCredentials();

        IEnumerable<SecretFolder> GetChildFolders(SecretFolder folder);

        IEnumerable<Secret> GetChildSecrets(SecretFolder entity);

        GetEntitiesResult GetEntities(GetEntitiesRequest request);

        SecretFolder UpdateFolder(SecretFolder folder);

        /// <summary>
        /// Move and copy members take the entity and a destination folder and return a Secret or
        /// SecretFolder result.
        /// </summary>
        Secret MoveSecret(Secret entity, SecretFolder destinationFolder);

        Secret CopySecret(Secret entity, SecretFolder destinationFolder);

        IEnumerable<SecretFolder> GetFolders();
        IEnumerable<Secret> GetSecrets();
        /// <summary>
        /// True when folderToTest is parentFolder itself or lies beneath it.
        /// </summary>
        bool IsParent(SecretFolder folderToTest, SecretFolder parentFolder);

        SecretFolder MoveFolder(SecretFolder entity, SecretFolder destinationFolder);

        SecretFolder CopyFolder(SecretFolder sourceFolder, SecretFolder destinationFolder);

        Secret UpdateSecret(Secret secret);

        SecretRepository UpdateRepository(SecretRepository repository);

        RecentSecret AddRecentSecret(RecentSecret secret);

        void DeleteRecentSecret(RecentSecret secret);

        IEnumerable<RecentSecret> GetRecentSecrets();

        IEnumerable<SecretRepository> GetRepositories(Common.Constants.SecretRepositoryType secretRepositoryType);

        GetRepositoriesResult GetRepositories(GetRepositoriesRequest request);

        void DeleteRepository(SecretRepository repository);

        /// <summary>
        /// Favourites are typed as SecretRepositoryEntity rather than as Secret or SecretFolder.
        /// </summary>
        IEnumerable<SecretRepositoryEntity> GetFavorites();
    }
}
