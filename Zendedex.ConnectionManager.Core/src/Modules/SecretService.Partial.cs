/*
 * Copies a secret within its own repository. The secret's repository id selects an adapter, and
 * the parent folder id, when set, is resolved through that adapter. The adapter's copy then runs
 * on a pool thread while an app wait state is held.
 */
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class LocalRepositoryContentManager
    {
        public async Task<Secret> CopySecret(Secret secret)
        {
            Secret newSecret = null;
            if (secret == null) throw new ArgumentNullException(nameof(secret));

            var newSecretRepositoryAdapter = await repositoryFactory
                .CreateRepositoryAdapter(secret.SecretRepositoryId).ConfigureAwait(false);

            var secretFolder = secret.ParentFolderId != null
                ? await newSecretRepositoryAdapter.GetFolder(secret.ParentFolderId)
                : null;
            
            // The wait state is disposed only after the pool-thread copy finishes. The lambda
            // stores the copy in newSecret, which the method then returns.
            using (await AppWaitState.CreateWaitState(messenger)) await Task.Run(async () =>
            {
                return newSecret = await newSecretRepositoryAdapter.CopySecret(secretFolder, secret).ConfigureAwait(false);
            });

            return newSecret;
        }     
    }
}
