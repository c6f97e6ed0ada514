/*
 * Lets a storage be opened through the untyped IExternalStorage interface by casting the settings
 * with as. Settings of another type arrive as null, which CsvFileStorage.Open rejects with
 * ArgumentNullException.
 */
using System;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{

    internal abstract class ExternalStorageBase<TRequest> : IExternalStorage<TRequest>, IExternalStorage, IDisposable
        where TRequest : StorageSettings
    {
        public void Open(StorageSettings request)
        {
            Open(request as TRequest);
        }

        public abstract void Dispose();

        public abstract void Open(TRequest request);

        public abstract System.Threading.Tasks.Task<IExternalStorageContent> ReadAllContent();
    }
}
