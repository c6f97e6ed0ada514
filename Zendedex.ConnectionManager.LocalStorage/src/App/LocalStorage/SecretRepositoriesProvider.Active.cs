using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace App.LocalStorage
{
    /// <summary>
    /// The active repository and the unlocking of repositories. Unlocking clears the repository's
    /// IsLocked flag in storage (it is not written to the file), which CreateRepositoryAdapter needs.
    /// </summary>
    internal partial class SecretRepositoriesProvider
    {
        private string _activeRepositoryId;

        public string ActiveRepositoryId => _activeRepositoryId;

        public RepositorySettings ActiveRepository =>
            string.IsNullOrEmpty(_activeRepositoryId) ? null : ToRepositorySettings(GetRepository(_activeRepositoryId));

        public RepositorySettingsCollection RepositorySettings => new RepositorySettingsCollection
        {
            ActiveRepositoryId = _activeRepositoryId,
            Repositories = _localStorage.IsLoaded
                ? GetRepositories().Select(ToRepositorySettings).ToList()
                : new List<RepositorySettings>()
        };

        /// <summary>
        /// False, and the active repository unchanged, when no repository has the id.
        /// </summary>
        public Task<bool> SetActiveRepositoryAsync(string id)
        {
            if (string.IsNullOrEmpty(id) || !ContainsRepository(id))
            {
                return Task.FromResult(false);
            }

            _activeRepositoryId = id;
            return Task.FromResult(true);
        }

        public Task<RepositorySettings> GetActiveRepository()
        {
            return Task.FromResult(ActiveRepository);
        }

        public Task<RepositorySettingsCollection> GetRepositorySettingsCollection()
        {
            return Task.FromResult(RepositorySettings);
        }

        /// <summary>
        /// Unlocks the repository and makes it the active one; false when no repository has the id.
        /// </summary>
        public Task<bool> UnlockRepository(string id)
        {
            if (string.IsNullOrEmpty(id) || !ContainsRepository(id))
            {
                return Task.FromResult(false);
            }

            var repository = GetRepository(id);
            repository.IsLocked = false;
            UpdateRepository(repository);
            _activeRepositoryId = id;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Locks every repository; none stays active.
        /// </summary>
        public Task DisableAllDatabases()
        {
            foreach (var repository in GetRepositories().Where(r => !r.IsLocked))
            {
                repository.IsLocked = true;
                _localStorage.UpdateRepository(repository);
            }

            _activeRepositoryId = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Whether the repository is kept in this local storage.
        /// </summary>
        public Task<bool> CheckIfStorageLocalStorage(string id)
        {
            return Task.FromResult(!string.IsNullOrEmpty(id) && ContainsRepository(id));
        }

        private static RepositorySettings ToRepositorySettings(SecretRepository repository)
        {
            return new RepositorySettings
            {
                DatabaseId = repository.Id,
                RepositoryType = repository.Type,
                ApplicationMode = repository.Type == SecretRepositoryType.Local
                    ? ApplicationMode.LocalStorageMode
                    : ApplicationMode.SecretServerMode,
                Locked = repository.IsLocked,
                // Every change is written at once, so nothing waits to be written.
                RequireCommit = false
            };
        }
    }
}
