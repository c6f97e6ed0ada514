/*
 * Manages secret repositories held in local storage and builds connected adapters for them. The
 * repository methods forward to the injected storage after checking that it is loaded, throwing
 * InvalidOperationException if not. Each method that changes data calls Save straight after, so
 * every create, update or delete is persisted on its own. CreateRepositoryAdapter looks a
 * repository up through the same checked path and refuses locked repositories. It then resolves an
 * adapter from the Autofac scope, keyed by the repository's type name, and connects it before
 * handing it back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage;

namespace App.LocalStorage
{
    internal partial class SecretRepositoriesProvider : ISecretRepositoriesProvider
    {
        private readonly ILocalStorage _localStorage;

        /// <summary>
        /// Autofac scope used only to resolve adapters by name in CreateRepositoryAdapter.
        /// </summary>
        private readonly ILifetimeScope _container;
        /// <summary>
        /// Constructor accepting dependencies
        /// </summary>
        /// <param name="container"></param>
        /// <param name="localStorage"></param>
        public SecretRepositoriesProvider(ILifetimeScope container, ILocalStorage localStorage)
        {
            _localStorage = localStorage;
            _container = container;
        }

        #region Repository methods

        public IEnumerable<SecretRepository> GetRepositories()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }

            return _localStorage.GetRepositories();
        }

        public IEnumerable<SecretRepository> GetRepositories(SecretRepositoryType secretRepositoryType)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }

            return _localStorage.GetRepositories(secretRepositoryType);
        }
        
        public SecretRepository CreateRepository(SecretRepository repositoryToAdd)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }
            var createdSecret = _localStorage.AddRepository(repositoryToAdd);
            // Saving after the add means Save is skipped when AddRepository throws.
            _localStorage.Save();
            return createdSecret;
           
        }

        /// <summary>
        /// Update repository and save
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        public SecretRepository UpdateRepository(SecretRepository repository)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }
            var result = _localStorage.UpdateRepository(repository);
            _localStorage.Save();
            return result;
        }
        
        public SecretRepository GetRepository(string id)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }

            return _localStorage.GetRepository(id);
        }
        public bool ContainsRepository(string id)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }

            return _localStorage.ContainsRepository(id);
        }
        public void DeleteRepository(SecretRepository repository)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }

            _localStorage.DeleteRepository(repository);
            _localStorage.Save();
        }
        #endregion

        #region Repository adapter methods

        public Task<GetRepositoriesResult> GetRepositories(GetRepositoriesRequest request)
        {

            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }

            // Storage answers synchronously, so the result is wrapped in an already completed task
            // to fit the asynchronous signature.
            return Task.FromResult(_localStorage.GetRepositories(request));
        }

        public async Task<ISecretRepositoryAdapter> CreateRepositoryAdapter(string repositoryId)
        {
            // Goes through GetRepository, so an unloaded storage throws here before any adapter is
            // resolved.
            var repo = GetRepository(repositoryId);
            if (repo.IsLocked)
            {
                throw new System.InvalidOperationException(Constants.RepositoryIsLockedError);
            }
            // Adapters are registered under the name of the repository type enum value: a Type
            // whose ToString gives X resolves the registration named X. A type with no such
            // registration makes Autofac throw.
            var adapter = _container.ResolveNamed<ISecretRepositoryAdapter>(repo.Type.ToString());
            // The adapter is connected to the repository before return, so callers get a ready
            // adapter; ConfigureAwait(false) lets the continuation run without the captured
            // context.
            await adapter.Connect(repo).ConfigureAwait(false);
            return adapter;
        }
        #endregion
    }
}
