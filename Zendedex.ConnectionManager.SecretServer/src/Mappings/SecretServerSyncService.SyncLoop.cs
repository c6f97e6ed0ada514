/*
 * Runs a background polling loop that, on each pass, rebuilds the favorite secrets, the favorite
 * folders and the pending secret list from Secret Server, then waits before the next pass. Each
 * collection is filled completely before it replaces the previous one. The first finished pass
 * completes the initialized task with true, and any earlier exit completes it with false. Secret
 * templates are fetched and mapped once, then served from a cached array.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using MvvmCross;
using MvvmCross.Logging;

namespace Mappings
{
    internal sealed partial class SecretServerSyncService : ISecretServerRepositoryAdapter
    {
        public async Task<List<SecretTemplate>> GetSecretTemplates()
        {
            // Each call returns a new list copied from the cached array, so a caller changing its
            // list leaves the cache unchanged.
            if (templates != null)
                return ((IEnumerable<SecretTemplate>)templates).ToList();

            var records = await client.ExecuteWithRetry(new Func<Task<IEnumerable<SecretTempleteRecord>>>(GetTemplateRecordsAsync), null);
            //convert the record models to usable secret models
            var result = mapper.Map<IEnumerable<SecretTempleteRecord>, IEnumerable<SecretTemplate>>(records)
                .ToList();
            // The cache is set only after fetching and mapping succeed, so a call that throws
            // leaves it null and the next call fetches again.
            templates = result.ToArray(); //materialize
            return result;
        }

        private async Task SyncLoopAsync()
        {
            try
            {
                // One session is opened before the loop and reused by every pass.
                var context = await OpenSessionAsync();
                while (true)
                {
                    cancellation.Token.ThrowIfCancellationRequested();

                    // Readers of favoriteSecrets see either the old set or the fully built new
                    // one, because the field is assigned only after the fetch completes.
                    var secrets = new ConcurrentDictionary<string, SecretServerSecret>();
                    await GetFavoritesRecursivelyAsync(secrets, context).ConfigureAwait(false);
                    favoriteSecrets = secrets;

                    var folders = new ConcurrentDictionary<string, SecretFolder>();
                    await UpdateFavoritesFromSecretServerAsync(folders, context).ConfigureAwait(false);
                    favoriteFolders = folders;

                    var secretList = new ConcurrentBag<SecretServerSecret>();
                    await SaveSecretsAsync(secretList, context).ConfigureAwait(false);
                    pendingSecrets = secretList;

                    // Only the first successful pass completes the task, and later passes skip
                    // this.
                    if (!initialized.Task.IsCompleted)
                        initialized.SetResult(true);

                    // The delay observes the token, so cancelling during the wait ends the loop
                    // through the OperationCanceledException handler.
                    await Task.Delay(TimeoutMilliseconds, cancellation.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                log.Debug(StringTable.ReadPackedString(6479));
            }
            catch (Exception ex)
            {
                // Any other exception ends the loop for good, and no further passes run.
                log.Error(string.Format(StringTable.ReadPackedString(6574), ex));
            }
            finally
            {
                // Callers awaiting initialization are released with false if the loop stops before
                // its first pass finishes.
                if (!initialized.Task.IsCompleted)
                    initialized.SetResult(false);
            }
        }

        private async Task SaveSecretsAsync(ConcurrentBag<SecretServerSecret> collectedSecrets, SecretFolderCache context)
        {
            try
            {
                var summaries = await client.ExecuteWithRetry(new Func<Task<IEnumerable<SecretSummary>>>(GetSecretSummariesAsync), null)
                    .ConfigureAwait(false);
                var filteredSummaries = summaries.Where(IsSupportedTemplate).ToList();
                foreach (var secret in MapSecrets(filteredSummaries, context))
                {
                    cancellation.Token.ThrowIfCancellationRequested();
                    collectedSecrets.Add(secret);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the loop stops, while other failures log and
                // refill the bag with the previous pass's secrets.
                throw;
            }
            catch (Exception ex)
            {
                log.Error(string.Format(StringTable.ReadPackedString(6665), ex));
                // The bag is emptied first so partly mapped secrets are discarded. pendingSecrets
                // still holds the last pass's bag because it is reassigned only after this method
                // returns.
                while (collectedSecrets.TryTake(out _)) { }
                var previous = pendingSecrets;
                if (previous != null)
                {
                    foreach (var secret in previous)
                        collectedSecrets.Add(secret);
                }
            }
        }
    }
}
