/*
 * Saves and loads SettingsContent asynchronously without location arguments; FileName and a flag
 * for whether settings are in local storage are settable.
 */
using System.Dynamic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal interface ISettingsStorage
    {
        Task SaveSettingsAsync(SettingsContent content);
        Task<SettingsContent> LoadSettingsAsync();
        bool AreSettingsStoredInLocalStorage { get; set; }
        string FileName { get; set; }

    }
}
