/*
 * Copies a secret by building a new one through CreateSecret from the source secret and its
 * resolved parent folder. The new secret is then saved through the adapter of the source's
 * repository.
 */
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class LocalRepositoryContentManager
    {
        /// <summary>
        /// The folder argument is ignored, and the folder comes from secret.ParentFolderId instead.
        /// It stays null when that id is null.
        /// </summary>
        public async Task<Secret> CopySecret(SecretFolder _, Secret secret)
        {
            if (secret == null) throw new ArgumentNullException(nameof(secret));
            var adapter = await repositoryFactory.CreateRepositoryAdapter(secret.SecretRepositoryId).ConfigureAwait(false);
            var sourceSecretFolder = secret.ParentFolderId != null
                ? await adapter.GetFolder(secret.ParentFolderId)
                : null;
            var newSecret = await CreateSecret(secret, sourceSecretFolder).ConfigureAwait(false);            
            // The secret the dialog returns is stored under the wait state.
            using (await AppWaitState.CreateWaitState(messenger)) return await Task.Run(() => adapter.CreateSecret(newSecret));
        }  
    }
}
