/*
 * Manages favorite secrets across the secret repositories by asking the repositories provider for
 * an adapter per repository id and delegating to it. Marking favorites goes to the adapter of the
 * entities' own repository. Listing favorites and refreshing caches run concurrently over every
 * unlocked repository. Listed favorites from all repositories are merged, then filtered and
 * ordered as one collection before paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;


namespace Zendedex.ConnectionManager.Core.FavoriteSecrets
{
    internal sealed class FavoriteSecretsProvider : IFavoriteSecretsProvider
    {
        private readonly ILifetimeScope _container;
        private readonly ISecretRepositoriesProvider _repositoriesProvider;

        public FavoriteSecretsProvider(ILifetimeScope container, ISecretRepositoriesProvider repositoriesProvider)
        {
            _container = container;
            _repositoriesProvider = repositoriesProvider;
        }

        /// <summary>
        /// Starts one cache refresh per unlocked repository and awaits them together; if any
        /// refresh fails, the awaited task faults once all have finished.
        /// </summary>
        public async Task ClearCache()
        {
            var tasks = _repositoriesProvider.GetRepositories()
                .Where(x => !x.IsLocked).Select(ClearCache);
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        public async Task<SecretRepositoryEntity> Favorite(SecretRepositoryEntity entity, bool isFavorite)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            // The adapter is picked by the entity's SecretRepositoryId, so the change is made in
            // the repository the entity belongs to.
            var repositoryAdapter = await _repositoriesProvider.CreateRepositoryAdapter(entity.SecretRepositoryId).ConfigureAwait(false);

            return await repositoryAdapter.FavoriteEntity(entity, isFavorite).ConfigureAwait(false);
        }

        public async Task<IEnumerable<SecretRepositoryEntity>> Favorite(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite)
        {
            // A null collection or a null first element is rejected here; the whole batch then
            // goes to the adapter of the first entity's repository.
            if (entities?.First() == null) throw new ArgumentNullException(nameof(entities));
            var repositoryAdapter = await _repositoriesProvider
                .CreateRepositoryAdapter(entities.First().SecretRepositoryId)
                .ConfigureAwait(false);

            return await repositoryAdapter.FavoriteEntities(entities, isFavorite).ConfigureAwait(false);
        }

        /// <summary>
        /// Collects one repository's favorites into a list, which GetFavorites merges with the
        /// other repositories' lists.
        /// </summary>
        private async Task<List<SecretRepositoryEntity>> ListFavorites(SecretRepository repository)
        {
            var repositoryAdapter = await _repositoriesProvider.CreateRepositoryAdapter(repository.Id);
            var favorites = await repositoryAdapter.GetFavorites().ConfigureAwait(false);
            return favorites.ToList();
        }

        public async Task<GetEntitiesResult> GetFavorites(GetEntitiesRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            // Positioning by entity and narrowing to a folder are rejected, so only filtering,
            // ordering, offset and page size apply to favorites.
            if (request.ScrollToEntity != null) throw new ArgumentException("ScrollToEntity is not supported");
            if (request.Folder != null) throw new ArgumentException("Folder is not supported");

            var tasks = _repositoriesProvider.GetRepositories()
                .Where(x => !x.IsLocked).Select(ListFavorites);

            var favoriteResults = await Task.WhenAll(tasks);
            // With no unlocked repositories, WhenAll yields an empty array, so an empty page is
            // returned with TotalCount left at its default.
            if (favoriteResults == null || favoriteResults.Length == 0)
            {
                return new GetEntitiesResult() { Entities = new List<SecretRepositoryEntity>() };
            }

            //Filter here combines entities from all repositories before calculating final pagination
            IEnumerable<SecretRepositoryEntity> combinedEntries = null;
            //Combine entities from repository into a single collection of all entities from all repository
            foreach (var favoriteResult in favoriteResults)
                combinedEntries = combinedEntries == null ? favoriteResult : combinedEntries.Concat(favoriteResult);

            // TotalCount is taken from the filtered set before paging, so 25 matching favorites
            // with Offset 20 and PageSize 10 give 5 entities and a TotalCount of 25.
            var filteredResult = combinedEntries.Filter(request).ToList();
            var paginatedResult = filteredResult.Order(request).Skip(request.Offset).Take(request.PageSize).ToList();
            return new GetEntitiesResult() { TotalCount = filteredResult.Count, Entities = paginatedResult };
        }

        /// <summary>
        /// Refreshes the favorites cache held by this repository's adapter.
        /// </summary>
        private async Task ClearCache(SecretRepository repository)
        {
                var repositoryAdapter = await _repositoriesProvider.CreateRepositoryAdapter(repository.Id);
                await repositoryAdapter.RefreshFavoritesCache().ConfigureAwait(false);
        }
    }
}
