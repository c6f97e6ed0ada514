using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Describe external storage
    /// </summary>
    public interface IExternalStorage : System.IDisposable
    {
        /// <summary>
        /// Open storage dependant on settings provided
        /// </summary>
        /// <param name="request">The settings needed to open the storage</param>
        void Open(StorageSettings request);

        /// <summary>
        /// Read all the secrets from a file
        /// </summary>
        /// <returns>All the secrets as a list</returns>
        Task<IExternalStorageContent> ReadAllContent();
    }
}
