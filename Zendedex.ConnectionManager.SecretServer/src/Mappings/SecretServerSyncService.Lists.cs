/*
 * Waits for the service's initialization signal, then answers secret and folder queries from
 * in-memory dictionaries keyed by Id. Folders are fetched with retry, mapped from summaries, given
 * repository paths and gathered into a folder cache. Secrets get their folder path and full path
 * from their parent folder's path or the repository name. Favorites change through UpdateSecret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    /// <summary>
    /// Keeps the folders, secrets and favorites of a Secret Server repository available to the application.
    /// </summary>
    internal sealed partial class SecretServerSyncService : ISecretServerRepositoryAdapter
    {
        private sealed partial class FavoriteContext
        {
            internal void AssignPaths(SecretServerSecret secret)
            {
                // An unresolved parent Id leaves folderPath null, so FullPath becomes the
                // separator plus the name, and FolderPath stays null.
                string folderPath = null;
                if (secret.ParentFolderId != null)
                {
                    SecretFolder parentFolder;
                    if (Cancellation.TryGet(secret.ParentFolderId, out parentFolder))
                    {
                        folderPath = parentFolder.FullPath;
                    }
                }
                else
                {
                    // A secret without a parent sits at the repository root, so the repository
                    // name serves as its folder path, or empty when unnamed.
                    folderPath = Cache.repository.Name ?? "";
                }
                secret.SecretRepositoryId = Cache.repository.Id;
                secret.FullPath = folderPath + StringTable.ReadPackedString(324) + secret.Name;
                secret.FolderPath = folderPath;
            }
        }

        private async Task<SecretFolderCache> BuildFolderCacheAsync()
        {
            var tree = new SecretFolderCache();
            var folders = await LoadFoldersAsync();
            // Folders are added in the order LoadFoldersAsync returns them.
            folders.ForEach(f => tree.Add(f));
            return tree;
        }

        private async Task<List<SecretFolder>> LoadFoldersAsync()
        {
            var summaries = await client.ExecuteWithRetry<IEnumerable<FolderSummary>>(GetFolderSummariesAsync, null);
            var folders = mapper.Map<IEnumerable<FolderSummary>, IEnumerable<SecretFolder>>(summaries).ToList();
            // Each mapped folder gets repository path data before callers see it.
            folders.ForEach(ApplyRepositoryPath);
            return folders;
        }

        public async Task<IEnumerable<SecretServerSecret>> ListSecrets()
        {
            var waitResult = await initialized.Task.ConfigureAwait(false);
            // A false result means initialization did not complete, so the caller gets a
            // cancellation rather than an incomplete list.
            if (!waitResult)
            {
                throw new OperationCanceledException();
            }
            return favoriteSecrets.Values.ToList();
        }

        public async Task<IEnumerable<SecretServerSecret>> ListSecretItems()
        {
            var waitResult = await initialized.Task.ConfigureAwait(false);
            if (!waitResult)
            {
                throw new OperationCanceledException();
            }
            // Works on a snapshot copy of the pending secrets and applies RefreshSecretFavorite to
            // each one before returning it.
            var secrets = ((IEnumerable<SecretServerSecret>)pendingSecrets).ToList();
            secrets.ForEach(RefreshSecretFavorite);
            return secrets;
        }

        public async Task UpdateSecret(SecretServerSecret secret)
        {
            var waitResult = await initialized.Task.ConfigureAwait(false);
            // If initialization failed, the update is silently dropped.
            if (waitResult)
            {
                if (!secret.IsFavorite)
                {
                    SecretServerSecret s;
                    // Removing an Id that is not present is ignored.
                    var tryDelete = favoriteSecrets.TryRemove(secret.Id, out s);
                }
                else
                {
                    // Stores the mapper's result under the secret's Id, replacing any earlier
                    // entry.
                    favoriteSecrets[secret.Id] = mapper.Map<SecretServerSecret>(secret);
                }
            }
        }

        public async Task<IEnumerable<SecretFolder>> ListFolders()
        {
            var waitResult = await initialized.Task.ConfigureAwait(false);
            if (waitResult)
            {
                return favoriteFolders.Values.ToList();
            }
            // Unlike ListSecrets, a failed initialization yields an empty list here instead of an
            // exception.
            return new List<SecretFolder>();
        }
    }
}
