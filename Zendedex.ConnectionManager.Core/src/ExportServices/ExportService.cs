/*
 * Copies a secret folder tree into a destination repository. After checking that the destination
 * is present and non-empty, it opens a wait state, builds a repository adapter from the first
 * destination entity's repository id, and runs that adapter's copy on the thread pool. It returns
 * the copied entities as a list.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Utils;

#endregion

namespace Zendedex.ConnectionManager.Core.ExportServices
{
    internal partial class ExportService
    {
        #region Copy

        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="destinationTree"></param>
        /// <returns></returns>
        public async Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder tree, IEnumerable<SecretRepositoryEntity> destinationTree)
        {
            if (destinationTree == null)
                throw new ArgumentNullException(nameof(destinationTree));

            // An empty destination is rejected too, because First() below needs at least one
            // entity.
            if (destinationTree.Count() == 0)
                throw new ArgumentNullException(nameof(destinationTree));

            // This is assigned inside the Task.Run lambda and read only after that task is
            // awaited.
            List<SecretRepositoryEntity> copiedItems = null;

            // The using block disposes the wait state once the copy finishes or throws.
            using (var waitdialog = await AppWaitState.CreateWaitState(CopyWaitMessage))
            {
                //Get Repository Adapter
                var repoAdapter = await _repositoryAdapterFactory.CreateRepositoryAdapter(destinationTree.First().SecretRepositoryId).ConfigureAwait(false);

                await Task.Run(async () =>
                {
                    copiedItems = (await repoAdapter.CopyItems(tree, destinationTree)).ToList();
                });
            }

            // If the adapter throws, the exception propagates and nothing is returned.
            return copiedItems;
        }
        #endregion
    }
}
