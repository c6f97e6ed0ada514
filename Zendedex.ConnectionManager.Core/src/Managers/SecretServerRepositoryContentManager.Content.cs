/*
 * Every content operation of a secret server repository is handed to an adapter that
 * SecretRepositoriesProvider creates from an entity's SecretRepositoryId, and the adapter's result
 * is returned as is. Each public method gets a fresh adapter through GetAdapter, then makes one or
 * two awaited calls on it, and no state is kept between calls. The code does only a little itself.
 * It chooses which entity names the repository, walks up the folder chain for inherited
 * credentials, and refuses file imports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// The content operations of a secret server repository that are not done in the browser: they
    /// go to the repository's adapter (the secret server client).
    /// </summary>
    internal partial class SecretServerRepositoryContentManager
    {
        /// <summary>
        /// This is a second name for SecretRepositoriesProvider. It reads that property on every
        /// access, so the two always match.
        /// </summary>
        private ISecretRepositoriesProvider _secretRepositoriesProvider => SecretRepositoriesProvider;

        /// <summary>
        /// A new adapter is requested on every call. The repository is picked only by the entity's
        /// SecretRepositoryId.
        /// </summary>
        private Task<ISecretRepositoryAdapter> GetAdapter(SecretRepositoryEntity entity)
        {
            return SecretRepositoriesProvider.CreateRepositoryAdapter(entity.SecretRepositoryId);
        }

        public override async Task<Secret> CreateSecret(Secret secret)
        {
            return await (await GetAdapter(secret).ConfigureAwait(false)).CreateSecret(secret).ConfigureAwait(false);
        }

        public override async Task<Secret> DuplicateSecret(Secret secret)
        {
            var adapter = await GetAdapter(secret).ConfigureAwait(false);
            // A secret with no ParentFolderId is copied with a null folder. Otherwise its parent
            // is looked up first and passed to CopySecret.
            var folder = secret.ParentFolderId != null ? await adapter.GetFolder(secret.ParentFolderId).ConfigureAwait(false) : null;
            return await adapter.CopySecret(folder, secret).ConfigureAwait(false);
        }

        public override async Task DeleteItems(IEnumerable<SecretRepositoryEntity> items)
        {
            var list = items.ToList();
            // An empty list returns before any adapter is created. Otherwise the adapter comes
            // from the first item, so every item is sent to that item's repository.
            if (list.Count == 0)
                return;
            await (await GetAdapter(list[0]).ConfigureAwait(false)).DeleteItems(list).ConfigureAwait(false);
        }

        public override async Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            // The adapter is chosen by the destination folder, not by the items, so the items go
            // to the destination's repository.
            return await (await GetAdapter(destinationFolder).ConfigureAwait(false)).MoveItems(destinationFolder, items).ConfigureAwait(false);
        }

        public override async Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            return await (await GetAdapter(destinationFolder).ConfigureAwait(false)).CopyItems(destinationFolder, items).ConfigureAwait(false);
        }

        public override async Task<SecretFolder> CreateFolder(SecretFolder folder)
        {
            return await (await GetAdapter(folder).ConfigureAwait(false)).CreateFolder(folder).ConfigureAwait(false);
        }

        public override async Task<SecretFolder> EditFolder(SecretFolder folder)
        {
            return await (await GetAdapter(folder).ConfigureAwait(false)).UpdateFolder(folder).ConfigureAwait(false);
        }

        public override async Task<Secret> LoadCredentialsToSecret(Secret secret)
        {
            // If the adapter finds no secret with this Id, the secret passed in is returned
            // unchanged.
            return await (await GetAdapter(secret).ConfigureAwait(false)).GetSecret(secret.Id).ConfigureAwait(false) ?? secret;
        }

        /// <summary>
        /// The nearest parent folder whose credentials are not inherited (null when every folder up to
        /// the root inherits).
        /// </summary>
        public override async Task<SecretFolder> GetParentCredentialsInheritedFrom(SecretRepositoryEntity entity)
        {
            var adapter = await GetAdapter(entity).ConfigureAwait(false);
            var parentFolderId = entity.ParentFolderId;
            // A folder with null Credentials counts as having its own credentials. Example: a
            // secret sits in folder C, C uses UseParent, and C's parent B has embedded
            // credentials, so B is returned. A folder that cannot be found ends the walk with
            // null.
            while (parentFolderId != null)
            {
                var parentFolder = await adapter.GetFolder(parentFolderId).ConfigureAwait(false);
                if (parentFolder == null)
                    return null;
                if (parentFolder.Credentials == null || parentFolder.Credentials.CredentialsType != CredentialsType.UseParent)
                    return parentFolder;
                parentFolderId = parentFolder.ParentFolderId;
            }

            return null;
        }

        /// <summary>
        /// Files are imported into the local repository only; a secret server takes its imports on its own pages.
        /// </summary>
        public override Task ImportFile(SecretFolder target, ImportFileType type)
        {
            // The method is not async, so the exception is thrown at the call itself rather than
            // carried in a returned task.
            throw new NotSupportedException("Import into a secret server repository is done on the server's web pages.");
        }
    }
}
