/*
 * Exposes get, set and clear for UserSettings alongside asynchronous load, save and reset with no
 * arguments, and an IsLoaded flag.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;

namespace App.LocalStorage
{
    internal interface IUserSettingsStore
    {
        Task LoadAsync();
        Task SaveAsync();
        Task ResetAsync();

        bool IsLoaded { get; }

        void SetUserSettings(UserSettings userSettings);
        UserSettings GetUserSettings();
        void ClearUserSettings();
    }
}
