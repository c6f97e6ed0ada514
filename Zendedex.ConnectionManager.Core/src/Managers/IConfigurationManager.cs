using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Controls configuration loading and unlocking, encrypted mode, user data location and vault
    /// unlocking.
    /// </summary>
    public interface IConfigurationManager
    {
        Task UnlockConfiguration();
        /// <summary>
        /// Reports whether UnlockConfiguration has completed.
        /// </summary>
        bool IsConfigurationUnlocked { get; }

        Task ActivateProtocolHandlerConfiguration();
        Task ProcessConfiguration();
        Task UnlockRepository(string id);
        Task ProcessGlobalSettings();
        Task DeleteSecretServer(string id);
        Task SelectUserDataLocation();
        Task SelectApplicationMode();
        Task DisableEncryptedMode();
        Task EnableEncryptedMode();
        Task LoadUserSettings();

        // The chains the class's pieces hold, for their starters (the menu and the app start):
        /// <summary>Opens the global session settings dialog (unlocking first when locked).</summary>
        Task UpdateGlobalSettings();
        /// <summary>Opens the list of vault servers (add, edit, remove).</summary>
        Task OpenSecretServerDialogs();
        /// <summary>Loads the data folder's storage; publishes LocalStorageLoadedMessage once unlocked.</summary>
        Task SetInitialConfiguration(bool isStartup);
        /// <summary>First run: the application-mode dialog, then the unencrypted storage or the vault login.</summary>
        Task SelectApplicationMode(bool deleting);
        /// <summary>Encrypted mode: confirmation (unless confirmed), the master password, the switch and a notice.</summary>
        Task TransitionApplicationToEncryptedMode(bool isConfirmed, bool storageExists);
        /// <summary>Leaving encrypted mode: confirmation, a backup of the local connections, the reset.</summary>
        Task ExitApplicationFromEncryptedMode(bool isRequestedByUser = false);
    }
}
