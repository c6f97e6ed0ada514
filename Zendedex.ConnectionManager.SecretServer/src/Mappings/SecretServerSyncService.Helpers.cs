/*
 * Maps Secret Server summaries into common secret and folder models, stamping each with the bound
 * repository and with favorite flags looked up in the favoriteSecrets and favoriteFolders
 * dictionaries, and wraps the REST client calls that fetch summaries, folders and templates.
 * ConfigureRepository has to run first: it binds the repository these helpers read, configures the
 * client and starts the background sync task that Disconnect later cancels and awaits.
 */
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using Common = Zendedex.ConnectionManager.Common;

namespace Mappings
{

    /// <summary>
    /// Provides Secret Server specific implementations of methods for retrieving secrets, folders and managing favorites
    /// </summary>
    internal sealed partial class SecretServerSyncService : ISecretServerRepositoryAdapter
    {
        private List<Common.Models.SecretServerSecret> MapSecrets(IEnumerable<SecretSummary> summarySecrets, SecretFolderCache folderCache)
        {
            List<Common.Models.SecretServerSecret> response = new List<Common.Models.SecretServerSecret>();
           // The mapper converts all summaries in one pass; the list is materialized so each
           // mapped secret can be mutated in place below.
           var convertedSecretList = mapper.Map<IEnumerable<SecretSummary>, IEnumerable<Common.Models.SecretServerSecret>>(summarySecrets).ToList();
            convertedSecretList.ForEach(secret =>
            {
                // The repository field is reached through a cast and also supplies the id, so this
                // needs ConfigureRepository to have bound a repository first.
                secret.Repository = (Common.Models.SecretServerRepository)repository;
                secret.IsFavorite = favoriteSecrets.ContainsKey(secret.Id);
                secret.SecretRepositoryId = repository.Id;
            });
            response.AddRange(convertedSecretList);
            return response;
        }

        private bool IsSupportedTemplate(SecretSummary arg)
        {
            var secretTempleteRecords = repository.SecretTempletes;
            // The numeric template id is turned into a string because the repository's template
            // collection is checked with Contains using string values.
            bool containsKey = secretTempleteRecords.Contains(arg.SecretTemplateId.ToString());
            return containsKey;
        }

        private static string BuildEntitiesQuery(Common.Models.GetEntitiesRequest request)
        {
            // Absent folder or connection type are passed as null through the null-conditional
            // operators rather than throwing.
            return string.Format(
                StringTable.ReadPackedString(293),
                request.Folder?.Id,
                request.SortColumn,
                request.SortDirection,
                request.FilterText,
                request.ConnectionType?.Name);
        }

        private Task<IEnumerable<SecretTempleteRecord>> GetTemplateRecordsAsync() => client.RestClient.GetTemplateRecords();

        private Task<IEnumerable<SecretSummary>> GetSecretSummariesAsync() => client.RestClient.ListAllSecretSummaries();

        private Task<IEnumerable<string>> GetFolderIdsAsync() => client.RestClient.GetFavoriteSecretsAsync();

        private void UpdateFolderFavorite(Common.Models.SecretFolder folder) => folder.IsFavorite = favoriteFolders.ContainsKey(folder.Id);

        private void UpdateSecretFavorite(Common.Models.SecretServerSecret secret) => secret.IsFavorite = favoriteSecrets.ContainsKey(secret.Id);

        private Task<IEnumerable<SecretSummary>> GetSummariesAsync() => client.RestClient.ListSecretSummaries();

        private Task<IEnumerable<FolderSummary>> GetFolderSummariesAsync() => client.RestClient.GetFoldersByParent(null);

        private void ApplyRepositoryPath(Common.Models.SecretFolder folder)
        {
            folder.SecretRepositoryId = repository.Id;
            // For repository "Repo" and folder path "A\B", FullPath becomes "Repo\A\B" and
            // FolderPath becomes "Repo\A", the parent part before the last backslash.
            folder.FullPath = $@"{repository.Name}\{folder.FolderPath}";
            folder.FolderPath = folder.FullPath.Substring(0, folder.FullPath.LastIndexOf(@"\"));
        }

        private void RefreshSecretFavorite(Common.Models.SecretServerSecret secret) => secret.IsFavorite = favoriteSecrets.ContainsKey(secret.Id);

        /// <summary>
        /// Binds the service to the given repository, configures the connection and starts loading the templates in the background
        /// </summary>
        /// <param name="secretRepository">The repository to synchronize</param>
        /// <returns></returns>
        public async Task ConfigureRepository(Common.Models.SecretRepository secretRepository)
        {
            // A service binds to one repository only, so a second call throws before any state
            // changes.
            if (repository != null)
            {
                throw new InvalidOperationException();
            }

            repository = secretRepository as Common.Models.SecretServerRepository;
            await client.ConfigureRepository(secretRepository);
            // The sync loop is stored rather than awaited so this method returns while syncing
            // continues; Disconnect awaits the stored task.
            syncTask = SyncLoopAsync();
        }

        /// <summary>
        /// Cancels the running background sync and waits for it to finish
        /// </summary>
        /// <returns></returns>
        public async Task Disconnect()
        {
            try
            {
                // Cancelling before awaiting lets the loop observe the token and end; any
                // exception from the awaited task, including cancellation, is logged instead of
                // propagated.
                cancellation.Cancel();
                await syncTask;
            }
            catch (Exception ex)
            {
                log.Error(string.Format(StringTable.ReadPackedString(6358), ex));
            }
        }
    }
}
