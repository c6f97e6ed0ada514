/*
 * Loads and saves SettingsContent asynchronously by folder name; no file name or password is
 * passed.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal interface ISettingsFileStore
    {
        Task<SettingsContent> LoadSettingsAsync(string folderName);
        Task SaveSettingsAsync(SettingsContent content, string folderName);
    }
}
