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
    }
}
