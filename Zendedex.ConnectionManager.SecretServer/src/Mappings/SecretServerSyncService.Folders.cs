/*
 * Answers folder queries from a single folder cache that every caller shares. Each public method
 * first awaits the initialization result and throws OperationCanceledException when it is false.
 * It then gets the cache through OpenSessionAsync, which builds the cache on the first call and
 * reuses it afterwards. Paged queries filter, sort and slice the folders and mark favorites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;

namespace Mappings
{
    /// <summary>
    /// Secret Server repository
    /// </summary>
    internal sealed partial class SecretServerSyncService : ISecretServerRepositoryAdapter
    {
        public async Task<Tuple<List<SecretFolder>, int>> GetFoldersPage(GetEntitiesRequest folderRequest, int skipCount, int takeCount)
        {
            if (!await initialized.Task.ConfigureAwait(false))
            {
                throw new OperationCanceledException();
            }

            var rootCache = await OpenSessionAsync();

            var folders = folderRequest.IncludeSubfolders
                ? rootCache.GetDescendants(folderRequest.Folder) // recursive
                : rootCache.GetChildren(folderRequest.Folder); //immediate

            // The filtered set is materialized so its full count can be returned alongside a
            // single page.
            var filteredFolders = folders.Filter(folderRequest).ToList();

            // For example, with 45 filtered folders, skipCount 40 and takeCount 10, this yields 5
            // folders.
            var secretFolders = filteredFolders.Order(folderRequest).Skip(skipCount).Take(takeCount).ToList();

            secretFolders.ForEach(UpdateFolderFavorite);

            // The second item is the filtered total (45 in the example above), not the page size.
            return new Tuple<List<SecretFolder>, int>(secretFolders, filteredFolders.Count);
        }

        public async Task<SecretFolder> GetFolderById(string id)
        {
            if (!await initialized.Task.ConfigureAwait(false))
            {
                throw new OperationCanceledException();
            }

            var rootCache = await OpenSessionAsync();

            if (rootCache.TryGet(id, out var folder))
            {
                // The favorite flag is refreshed from favoriteFolders by folder Id on every
                // lookup.
                folder.IsFavorite = favoriteFolders.ContainsKey(folder.Id);
                return folder;
            }

            throw new Exception($"Folder with id {id} does not exist in the cache or need to reload");
        }

        public async Task<IEnumerable<SecretFolder>> GetSubFolders(SecretFolder folder)
        {
            if (!await initialized.Task.ConfigureAwait(false))
            {
                throw new OperationCanceledException();
            }

            var rootCache = await OpenSessionAsync();

            var subFolders = rootCache.GetChildren(folder);

            return subFolders;
        }

        private async Task<SecretFolderCache> OpenSessionAsync()
        {
            SecretFolderCache cache = null;

            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                // Callers waiting on the gate reuse the cache that the first caller built instead
                // of building it again.
                if (syncContext != null)
                {
                    return syncContext;
                }

                // If the build throws, syncContext stays null, so the next call tries again.
                cache = syncContext = await BuildFolderCacheAsync();
            }
            finally
            {
                gate.Release();
            }

            return cache;
        }
    }
}
