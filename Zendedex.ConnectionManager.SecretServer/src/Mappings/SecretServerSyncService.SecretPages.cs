/*
 * Builds the favourite-secret map and serves paged slices of secrets, fetching more pages from the
 * server only when the cached list can't fill a request. GetSecretsAsync holds the store's
 * SyncObject across both the cached read and any LoadSecretsPageAsync call, so one caller at a
 * time updates the store's Items, Offset, Total and LoadedAllItems. Both paths drop secrets of
 * unsupported templates before mapping.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal sealed partial class SecretServerSyncService : ISecretServerRepositoryAdapter
    {
        private async Task GetFavoritesRecursivelyAsync(ConcurrentDictionary<string, SecretServerSecret> items, SecretFolderCache cache)
        {
            try
            {
                var summaries = await client
                    .ExecuteWithRetry<IEnumerable<SecretSummary>>(GetSummariesAsync, null)
                    .ConfigureAwait(false);

                var filteredSummaries = summaries
                    .Where(IsSupportedTemplate)
                    .ToList();

                // The indexer overwrites by Id, so a duplicate Id keeps the last mapped entity.
                foreach (var entity in MapSecrets(filteredSummaries, cache))
                {
                    // Checked per entity, so cancelling mid-loop rethrows with items only partly
                    // filled and not restored.
                    cancellation.Token.ThrowIfCancellationRequested();

                    entity.IsFavorite = true;

                    items[entity.Id] = entity;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates; any other failure is logged and refills favourites
                // with the previous pass's.
                throw;
            }
            catch (Exception e)
            {
                log.Error(string.Format(StringTable.ReadPackedString(6665), e));
                // Cleared first so entries from the failed pass don't mix with the earlier ones.
                items.Clear();
                // Read once into a local so the null check and the copy loop use the same
                // reference.
                var previous = favoriteSecrets;
                if (previous != null)
                {
                    foreach (var pair in previous)
                        items[pair.Key] = pair.Value;
                }
            }
        }

        private async Task<Tuple<List<SecretServerSecret>, int>> GetSecretsAsync(PagedSecretList store, GetEntitiesRequest request, int offset, int limit, SecretFolderCache cache)
        {
            await store.SyncObject.WaitAsync().ConfigureAwait(false);

            try
            {
                var items = store.Items.Skip(offset).Take(limit).ToList();

                // Compared against request.PageSize, not limit: with offset 40 and 50 cached
                // items, only 10 come back, so a page is fetched unless everything is loaded.
                if (items.Count < request.PageSize && !store.LoadedAllItems)
                {
                    // Fetches at least PageSize, so small limits still pull whole pages.
                    await LoadSecretsPageAsync(store, request, Math.Max(PageSize, limit), cache).ConfigureAwait(false);

                    // Re-sliced because the load appended to store.Items.
                    items = store.Items.Skip(offset).Take(limit).ToList();
                }

                items.ForEach(UpdateSecretFavorite);

                return new Tuple<List<SecretServerSecret>, int>(items, store.Total);
            }
            finally
            {
                store.SyncObject.Release();
            }
        }

        private async Task LoadSecretsPageAsync(PagedSecretList store, GetEntitiesRequest request, int limit, SecretFolderCache cache)
        {
            GetEntitiesRequest nextRequest;
            var processed = 0;

            // processed counts only supported secrets, so a full server page with many unsupported
            // ones loops again: limit 50, 50 returned, 30 kept gives processed 30 and another
            // fetch.
            do
            {
                nextRequest = mapper.Map<GetEntitiesRequest>(request);

                // Known columns are translated; unknown ones fall back to one of two fixed server
                // columns.
                if (!columnMap.TryGetValue(request.SortColumn, out string name))
                {
                    if (request.SortColumn == StringTable.ReadPackedString(6889))
                        nextRequest.SortColumn = StringTable.ReadPackedString(6918);
                    else
                        nextRequest.SortColumn = StringTable.ReadPackedString(6955);
                }
                else
                    nextRequest.SortColumn = name;

                var result = await client.ExecuteWithRetry<Tuple<List<SecretSummary>, int>>(() => client.RestClient.GetSecretSummaryPage(nextRequest, limit, store.Offset), null);

                var secrets = result.Item1;
                var filteredSecrets = secrets.Where(IsSupportedTemplate).ToList();

                processed += filteredSecrets.Count;

                store.Items.AddRange(MapSecrets(filteredSecrets, cache));

                // Advanced by the unfiltered count so the next request starts after every row
                // already returned.
                store.Offset += secrets.Count;

                // A short page ends loading; Total then counts only kept items, while otherwise it
                // is the server's total.
                if (secrets.Count < limit)
                {
                    store.Total = store.Items.Count;
                    store.LoadedAllItems = true;
                }
                else
                    store.Total = result.Item2;
            }
            while ((processed < limit && !store.LoadedAllItems));
        }
    }
}
