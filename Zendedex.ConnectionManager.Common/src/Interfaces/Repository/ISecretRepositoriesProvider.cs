/*
 * Declares the store of repository records, covering local and secrets-server ones. It offers
 * lookup by id or by type, a request-based query, create, update and delete, and a factory for an
 * ISecretRepositoryAdapter. The members under the second heading handle which repository is
 * active, the repository settings, unlocking and a local-storage check, mostly by repository id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Interfaces.Repository
{
    /// <summary>
    /// Keeps the list of repositories (local and secrets-server) and makes an adapter to connect to one.
    /// </summary>
    public interface ISecretRepositoriesProvider
    {
        IEnumerable<SecretRepository> GetRepositories();
        IEnumerable<SecretRepository> GetRepositories(SecretRepositoryType secretRepositoryType);
        Task<GetRepositoriesResult> GetRepositories(GetRepositoriesRequest request);
        SecretRepository CreateRepository(SecretRepository repositoryToAdd);
        SecretRepository UpdateRepository(SecretRepository repository);
        SecretRepository GetRepository(string id);
        bool ContainsRepository(string id);
        void DeleteRepository(SecretRepository repository);
        /// <summary>
        /// Adapters are made from a repository id here, not from a SecretRepository object; callers
        /// holding a record pass its Id.
        /// </summary>
        Task<ISecretRepositoryAdapter> CreateRepositoryAdapter(string repositoryId);

        // The active repository and unlocking (the configuration's callers)
        string ActiveRepositoryId { get; }
        RepositorySettings ActiveRepository { get; }
        RepositorySettingsCollection RepositorySettings { get; }
        Task<bool> SetActiveRepositoryAsync(string id);
        Task<RepositorySettings> GetActiveRepository();
        Task<RepositorySettingsCollection> GetRepositorySettingsCollection();
        Task<bool> UnlockRepository(string id);
        Task DisableAllDatabases();
        Task<bool> CheckIfStorageLocalStorage(string id);
    }
}
