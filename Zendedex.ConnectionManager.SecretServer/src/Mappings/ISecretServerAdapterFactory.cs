/*
 * Creates and releases repository adapters per repository; the module backs it with one shared
 * instance.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Mappings
{
    internal interface ISecretServerAdapterFactory
    {
        Task<ISecretServerRepositoryAdapter> CreateRepositoryAdapter(SecretRepository Repository2);
        Task ReleaseRepositoryAdapter(SecretRepository Repository2);
    }
}
