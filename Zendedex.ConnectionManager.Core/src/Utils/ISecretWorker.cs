/*
 * This is the contract for deleting one secret and for moving entities into a parent folder; both
 * operations are asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Utils
{
    internal interface ISecretWorker
    {
        Task<Secret> Delete(Secret entity);

        Task<IEnumerable<SecretRepositoryEntity>> Move(SecretFolder parentFolder, IEnumerable<SecretRepositoryEntity> secretEntities);
    }
}
