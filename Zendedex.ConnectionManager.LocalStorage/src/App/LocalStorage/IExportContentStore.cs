/*
 * Saves and loads ExportContent asynchronously in a given folder, which is the only location
 * argument.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal interface IExportContentStore
    {
        Task SaveExportContentAsync(ExportContent content, string folderName);
        Task<ExportContent> LoadExportContentAsync(string folderName);
    }
}
