using System;
using System.Threading.Tasks;

namespace App.LocalStorage
{
    internal partial class LocalStorageExporter
    {
        public async Task UpdateSecretsFile()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // Like the imports, the save runs in the background.
            await Task.Run(() => _localStorage.Save()).ConfigureAwait(false);
        }
    }
}
