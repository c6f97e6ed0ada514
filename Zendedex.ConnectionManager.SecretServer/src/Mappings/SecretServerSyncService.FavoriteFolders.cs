/*
 * Rebuilds the favorites map from a list of names: each name found in the session's folder cache
 * is flagged as favorite, then the map is replaced wholesale.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Mappings
{
    internal sealed partial class SecretServerSyncService : ISecretServerRepositoryAdapter
    {
        public async Task DeleteSecrets(IEnumerable<string> secretNames)
        {
            // A false initialization result ends the call before any session opens.
            if (!await initialized.Task.ConfigureAwait(false))
                throw new OperationCanceledException();

            var folderCache = await OpenSessionAsync().ConfigureAwait(false);

            var newData = new ConcurrentDictionary<string, SecretFolder>();
            foreach (var secretName in secretNames)
            {
                // Missing names are skipped; a repeated name rewrites the same key.
                if (folderCache.TryGet(secretName, out var secret))
                {
                    ((SecretRepositoryEntity)secret).IsFavorite = true;
                    newData[secretName] = secret;
                }
            }

            // Earlier entries not in secretNames drop out.
            favoriteFolders = newData;
        }
    }
}
