/*
 * Refreshes the shared favourite-secret, favourite-folder and pending-secret collections from a
 * freshly opened session, and serves paged secret queries through a per-query cache. Each refresh
 * fills a new collection and assigns it to its field only after the filling call returns, so a
 * read of a field gets a whole collection, never one being filled. GetSecretsPage waits for
 * initialization, then reuses one PagedSecretList per query key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Models;

namespace Mappings
{
    /// <summary>
    /// Service for working with repository entities <see cref="LoadCacheAsync"/> <see cref="LoadPendingSecretsAsync"/> <see cref="UpdateFavoritesFromSecretServerAsync"/>
    /// </summary>
    internal sealed partial class SecretServerSyncService : ISecretServerRepositoryAdapter
    {
        private async Task UpdateFavoritesFromSecretServerAsync(ConcurrentDictionary<string, SecretFolder> folders, SecretFolderCache cache)
        {
            try
            {
                // Each returned id counts only if the cache already knows that folder; unknown ids
                // are skipped silently.
                var favorites = await client.ExecuteWithRetry<IEnumerable<string>>(GetFolderIdsAsync, null).ConfigureAwait(false);

                foreach (var favorite in favorites)
                {
                    if (cache.TryGet(favorite, out var folder))
                    {
                        folder.IsFavorite = true;
                        folders[favorite] = folder;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation escapes, so ResetCache stops before favoriteFolders is reassigned.
                throw;
            }
            catch (Exception e)
            {
                // The previous pass's favourites refill the map, which replaces the cache.
                log.Error($"Favorites update failed due to: '{e}'");
                // Clearing first drops folders added before the failure; with no previous map the
                // result stays empty.
                folders.Clear();
                var previous = favoriteFolders;
                if (previous != null)
                {
                    foreach (var pair in previous)
                        folders[pair.Key] = pair.Value;
                }
            }
        }

        public async Task ResetCache()
        {
            var session = await OpenSessionAsync().ConfigureAwait(false);

            var secrets = new ConcurrentDictionary<string, SecretServerSecret>();

            await GetFavoritesRecursivelyAsync(secrets, session).ConfigureAwait(false);

            // Secrets are published before folders load, so a cancelled folder step leaves new
            // secrets beside the old folders.
            favoriteSecrets = secrets;

            var folders = new ConcurrentDictionary<string, SecretFolder>();

            await UpdateFavoritesFromSecretServerAsync(folders, session).ConfigureAwait(false);

            favoriteFolders = folders;
        }

        public async Task Flush()
        {
            var session = await OpenSessionAsync().ConfigureAwait(false);

            var bag = new ConcurrentBag<SecretServerSecret>();

            await SaveSecretsAsync(bag, session).ConfigureAwait(false);

            // If SaveSecretsAsync throws, pendingSecrets keeps its previous bag.
            pendingSecrets = bag;
        }

        public async Task<Tuple<List<SecretServerSecret>, int>> GetSecretsPage(GetEntitiesRequest request, int pageNumber, int pageSize)
        {
            // A false initialization result is reported to the caller as cancellation.
            if (!await initialized.Task.ConfigureAwait(false)) throw new OperationCanceledException();

            var session = await OpenSessionAsync();

            var key = BuildEntitiesQuery(request);

            if (!sessionCache.TryGetValue(key, out var tree))
            {
                await gate.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Rechecking under the gate stops two callers that both missed on the same key
                    // from each storing a tree; hits skip the gate entirely.
                    if (!sessionCache.TryGetValue(key, out tree))
                    {
                        tree = new PagedSecretList();

                        sessionCache[key] = tree;
                    }
                }
                finally
                {
                    gate.Release();
                }
            }

            var entity = await GetSecretsAsync(tree, request, pageNumber, pageSize, session).ConfigureAwait(false);

            return entity;
        }
    }
}
