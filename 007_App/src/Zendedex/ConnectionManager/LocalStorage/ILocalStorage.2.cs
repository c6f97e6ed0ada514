using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace Zendedex.ConnectionManager.LocalStorage
{
    
    /// <summary>
    /// The local repository of secrets, folders, repositories, recent items and user settings.
    /// Create or Load must run before the other members are used, and Save keeps the changes.
    /// </summary>
    public interface ILocalStorage
    {
        /// <summary>
        /// When no name is given, the repository is created without one.
        /// </summary>
        void Create(string localRepositoryName = null);
        void Load();
        void Save();
        bool IsLoaded { get; }
        string LocalRepositoryId { get; }

        SecretFolder AddFolder(SecretFolder folderToCreate);
        SecretFolder GetFolder(string id);

        Secret GetSecret(string id);

        IEnumerable<SecretFolder> GetFolders();
        IEnumerable<SecretFolder> GetChildFolders(SecretFolder folder);
        IEnumerable<Secret> GetChildSecrets(SecretFolder folder);

        RecentSecret AddRecentSecret(RecentSecret secret);
        void DeleteRecentSecret(RecentSecret secret);

        IEnumerable<SecretRepository> GetRepositories();
        SecretRepository AddRepository(SecretRepository repositoryToAdd);
        SecretRepository GetRepository(string id);

        bool ContainsRepository(string id);
        void DeleteRepository(SecretRepository repository);
        IEnumerable<RecentSecret> GetRecentSecrets();
        IEnumerable<SecretRepository> GetRepositories(SecretRepositoryType secretRepositoryType);
        void DeleteFolder(SecretFolder folder);

        Secret AddSecret(Secret secret);
        void DeleteSecret(Secret secret);

        SecretFolder UpdateFolder(SecretFolder folder);
        Secret UpdateSecret(Secret secret);
        SecretRepository UpdateRepository(SecretRepository repository);
        void UpdateUserSettings(UserSettings settings);

        UserSettings GetUserSettings();

        Secret MoveSecret(Secret secret, SecretFolder destinationFolder);
        Secret CopySecret(Secret secret, SecretFolder destinationFolder);
        SecretFolder MoveFolder(SecretFolder folderToMove, SecretFolder destinationFolder);
        SecretFolder CopyFolder(SecretFolder sourceFolder, SecretFolder destinationFolder);
        IEnumerable<Secret> GetSecrets();

        /// <summary>
        /// Returns entities and repositories based on a request object.
        /// </summary>
        GetEntitiesResult GetEntities(GetEntitiesRequest request);
        GetRepositoriesResult GetRepositories(GetRepositoriesRequest request);

        void ClearAllSecretsCredentials();

        IEnumerable<SecretRepositoryEntity> GetFavorites();

        /// <summary>
        /// Tells whether the tested folder is below the parent folder in the tree.
        /// </summary>
        bool IsParent(SecretFolder folderToTest, SecretFolder parentFolder);

        void ClearAllSecretServerCredentials();

        /// <summary>
        /// Releases the loaded data, so Load must run again before the storage is used.
        /// </summary>
        void Unload();
    }
}
