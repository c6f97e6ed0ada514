/*
 * Key-value storage for public key fingerprints, with explicit Load and Unload calls around Get
 * and Set.
 */
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IPublicKeyFingerprintStorageManager
    {
        void Load();
        void Unload();

        string Get(string key);

        void Set(string key, string value);
    }
}
