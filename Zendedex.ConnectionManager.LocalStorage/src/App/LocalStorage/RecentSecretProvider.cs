/*
 * Exposes create, delete and list operations on recent secrets by forwarding each call to the
 * injected local storage. Every method first checks that storage has been loaded and throws
 * InvalidOperationException otherwise, so storage must be loaded before any call. The two changing
 * methods then call Save, so each change is persisted at once.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Interfaces.RecentSecrets;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage;

namespace App.LocalStorage
{
    /// <summary>
    /// Provides recent secrets
    /// </summary>
    internal class RecentSecretProvider : IRecentSecretProvider
    {
        private readonly ILocalStorage _localStorage;

        /// <summary>
        /// Constructor accepting dependencies
        /// </summary>
        /// <param name="localStorage"></param>
        public RecentSecretProvider(ILocalStorage localStorage)
        {
            _localStorage = localStorage;
        }

        public RecentSecret CreateRecentSecret(RecentSecret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }
            // Save runs only after the add returns, so an exception from AddRecentSecret skips the
            // save.
            var createdSecret = _localStorage.AddRecentSecret(secret);
            _localStorage.Save();
            return createdSecret;
        }

        public void DeleteRecentSecret(RecentSecret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }
            _localStorage.DeleteRecentSecret(secret);
            _localStorage.Save();
        }

        public IEnumerable<RecentSecret> GetRecentSecrets()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new System.InvalidOperationException();
            }

            // Reading changes nothing, so no Save follows.
            return _localStorage.GetRecentSecrets();
        }
    }
}
