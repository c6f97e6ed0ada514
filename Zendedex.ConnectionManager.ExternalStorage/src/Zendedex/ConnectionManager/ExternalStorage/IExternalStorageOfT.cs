/*
 * Narrows the storage contract to one StorageSettings subtype; the module registers each closed
 * implementation by this generic interface.
 */
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    public interface IExternalStorage<TRequest>:IExternalStorage where TRequest : StorageSettings
    {
        void Open(TRequest request);
    }
}
