/*
 * Deletes a secret and moves secrets or folders by resolving a repository adapter from the
 * entity's repository id and running the adapter call on the thread pool. Each adapter call runs
 * while a wait state, created with the messenger, is held; it is disposed when the using block
 * ends.
 */
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Utils
{
    /// <inheritdoc />
    internal partial class SecretWorker : ISecretWorker
    {
        /// <inheritdoc />
        public async Task<Secret> Delete(Secret entity)
        {
            // A null entity throws before any adapter is created.
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            var adapter = await _adapterFactory.CreateRepositoryAdapter(entity.SecretRepositoryId).ConfigureAwait(false);

            var parent = entity.ParentFolderId != null ? await adapter.GetFolder(entity.ParentFolderId) : null;

            Secret result = null;

            using (await AppWaitState.CreateWaitState(_messenger))
            {
                // result is set only after DeleteSecret finishes; if that call throws, the
                // exception surfaces from the awaited Task.Run.
                await Task.Run(async () => { await adapter.DeleteSecret(entity); result = entity; });
                return result;
            }
        }

        /// <inheritdoc />
        public async Task<IEnumerable<SecretRepositoryEntity>> Move(SecretFolder parentFolder, IEnumerable<SecretRepositoryEntity> secretEntities)
        {
            if (secretEntities == null) throw new ArgumentNullException(nameof(secretEntities));
            // An empty sequence is rejected too, so First() below always has an element.
            if (secretEntities.Count() == 0) throw new ArgumentNullException(nameof(secretEntities));

            List<SecretRepositoryEntity> list = null;

            using (await AppWaitState.CreateWaitState(_messenger))
            {
                // Only the first entity's repository id picks the adapter, so every entity goes to
                // that one repository.
                var adapter = await _adapterFactory.CreateRepositoryAdapter(secretEntities.First().SecretRepositoryId).ConfigureAwait(false);

                await Task.Run(async () =>
                {
                    list = (await adapter.MoveItems(parentFolder, secretEntities)).ToList();
                });
            }

            return list;
        }
    }
}
