/*
 * Opens, creates and closes the local data file and user settings under an app data folder, with
 * encrypted and unencrypted variants for loading, creating and switching. Load reports the
 * DataFormatType it found, and LoadEncrypted takes a password as well as the folder.
 */
using System.Dynamic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace Zendedex.ConnectionManager.LocalStorage
{
    public interface ILocalStorageFacade
    {
        DataFormatType DataFormatType { get; }

        bool IsLocalStorageLoaded { get; }
        bool AreSettingsLoaded { get; }

        Task<bool> LoadUserSettings(string appDataFolder, bool upgrade = false);
        Task<DataFormatType> Load(string appDataFolder);
        Task LoadEncrypted(string appDataFolder, string password);
        Task SwitchToEncrypted(string password, string localRepositoryName);
        Task SwitchToUnencrypted();
        Task CreateEncrypted(string appDataFolder, string password, string localRepositoryName);
        Task CreateUnencrypted(string appDataFolder);
        Task CreateSettingsFile(string appDataFolder);
        Task CloseDataFile();
        /// <summary>
        /// Unlike the other methods it is synchronous and returns nothing.
        /// </summary>
        void ChangeDataFolder(string appDataFolder);
    }
}
