/*
 * Pages through a folder's secrets using a repository adapter obtained from the injected provider,
 * and leaves every other content operation abstract for derived managers. GetSecretsInFolder
 * fetches one name-sorted page after another and appends the Secret items until the repository
 * returns an empty page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal abstract class RepositoryContentManager : ILocalRepositoryContentManager
    {
        /// <summary>
        /// Upper bound on entities requested per call when paging through a folder.
        /// </summary>
        protected const int DefaultPageSize = 1000;
        protected readonly ISecretRepositoriesProvider SecretRepositoriesProvider;

        protected RepositoryContentManager(ISecretRepositoriesProvider secretRepositoriesProvider)
        {
            SecretRepositoriesProvider = secretRepositoriesProvider;
        }

        public async Task<List<Secret>> GetSecretsInFolder(SecretFolder folder)
        {
            if(folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }
            // A new adapter is created on each call for the repository the folder belongs to; a
            // null folder has already been rejected above, so this dereference is reached only
            // with a folder.
            var secretContainer = await SecretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);
            // Requests secrets only, sorted by name ascending, so that the offsets below step
            // through one ordering of the folder.
            var request = new GetEntitiesRequest
                {
                    PageSize = DefaultPageSize,
                    Folder = folder,
                    ReturnSecretsOnly = true,
                    SortColumn = "Name",
                    SortDirection = ListSortDirection.Ascending
                };
            var results = new List<Secret>();
            while(true)
            {
                // The offset is the number of secrets collected so far, so each request asks for
                // the page after the ones already read.
                request.Offset = results.Count;
                var result = await secretContainer.GetEntities(request).ConfigureAwait(false);
                results.AddRange(result.Entities.OfType<Secret>());
                // The loop ends only on an empty page, so one extra request is always made. For
                // 2500 secrets, offsets run 0, 1000, 2000 and 2500, and the last call returns
                // nothing.
                if(result.Entities.Count < 1)
                {
                    break;
                }
            }

            return results;
        }

        /// <summary>
        /// Copying, moving, creating, editing, deleting, importing and loading credentials are left
        /// to derived classes.
        /// </summary>
        public abstract Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);

        public abstract Task<SecretFolder> CreateFolder(SecretFolder folder);

        public abstract Task<Secret> CreateSecret(SecretRepository repository, SecretFolder destinationFolder);

        public abstract Task<Secret> CreateSecret(Secret secret);

        public abstract Task DeleteItems(IEnumerable<SecretRepositoryEntity> items);

        public abstract Task<Secret> DuplicateSecret(Secret secret);

        public abstract Task<SecretFolder> EditFolder(SecretFolder folder);

        public abstract Task<List<SecretRepositoryEntity>> EditItems(List<SecretRepositoryEntity> items);

        public abstract Task<SecretFolder> GetParentCredentialsInheritedFrom(SecretRepositoryEntity entity);

        public abstract Task ImportFile(SecretFolder target, ImportFileType type);

        public abstract Task<Secret> LoadCredentialsToSecret(Secret secret);

        public abstract Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);
    }
}
