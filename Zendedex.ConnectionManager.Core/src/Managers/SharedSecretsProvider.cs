/*
 * Merges the shared secrets of every unlocked Secret Server repository into one filtered, ordered
 * page, or refreshes those repositories' shared-secret caches. Both public methods list the
 * repositories through the injected provider and build an adapter for each by its id. They then
 * run the per-repository calls concurrently and await them together, so a fault in any one call
 * fails the whole operation.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using System.Linq;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal class SharedSecretsProvider : ISharedSecretsProvider
    {
        private readonly ILifetimeScope _scope;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;

        public SharedSecretsProvider(ILifetimeScope scope, ISecretRepositoriesProvider secretRepositoriesProvider)
        {
            _scope = scope;
            _secretRepositoriesProvider = secretRepositoriesProvider;
        }

        public async Task<GetEntitiesResult> GetSharedSecrets(GetEntitiesRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            // Requests that position by entity or folder are refused; only filtering, ordering and
            // offset paging apply to the merged list.
            if (request.ScrollToEntity != null)
                throw new ArgumentException("ScrollToEntity must be null");
            if (request.Folder != null)
                throw new ArgumentException("Folder must be null");

            // Select is lazy; Task.WhenAll enumerates it, which starts every adapter query at
            // once.
            var tasks = _secretRepositoriesProvider.GetRepositories(SecretRepositoryType.SecretServer).Where(c => !c.IsLocked).Select(ProcessSharedSecretsForRepository);
            var res = await Task.WhenAll(tasks);
            // With no unlocked repositories the array is empty, and TotalCount stays at its
            // default.
            if (res == null || res.Length == 0)
                return new GetEntitiesResult {Entities = new List<SecretRepositoryEntity>()};

            IEnumerable<SecretRepositoryEntity> list = null;
            foreach (var list2 in res)
            {
                if (list == null)
                    list = list2;
                else
                    list = list.Concat(list2);
            }
            // The filtered list is built once, so the count and the page come from the same set.
            var filered = list.Filter(request).ToList();
            // With 35 matches, Offset 20 and PageSize 10, items 21 to 30 are returned and
            // TotalCount is 35, the count before paging.
            var result = filered.Order(request).Skip(request.Offset).Take(request.PageSize).ToList();
            return new GetEntitiesResult {Entities = result, TotalCount = filered.Count};
        }

        public async Task ClearCache()
        {
            var tasks = _secretRepositoriesProvider.GetRepositories(SecretRepositoryType.SecretServer)
                .Where(c => !c.IsLocked)
                .Select(ClearSecretRepositoryCache);
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        private async Task<List<SecretRepositoryEntity>> ProcessSharedSecretsForRepository(SecretRepository repository)
        {
            ISecretRepositoryAdapter repo = await _secretRepositoriesProvider.CreateRepositoryAdapter(repository.Id);
            var sslist = await repo.GetSharedSecrets().ConfigureAwait(false);
            var result = sslist.ToList();
            return result;
        }

        private async Task ClearSecretRepositoryCache(SecretRepository repository)
        {
            var repo = await _secretRepositoriesProvider.CreateRepositoryAdapter(repository.Id);
            await repo.RefreshSharedSecretsCache().ConfigureAwait(false);
        }
    }
}
