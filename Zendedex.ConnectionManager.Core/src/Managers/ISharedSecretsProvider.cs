/*
 * Fetches shared secrets for an entities request and clears the cache behind those fetches.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using static Zendedex.ConnectionManager.Common.Models.GetEntitiesRequest;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface ISharedSecretsProvider
    {
        Task<GetEntitiesResult> GetSharedSecrets(GetEntitiesRequest request);

        Task ClearCache();
    }
}
