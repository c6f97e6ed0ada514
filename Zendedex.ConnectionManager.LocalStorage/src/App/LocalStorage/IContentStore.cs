/*
 * Saves, loads and checks for Content by folder name only; no file name is passed.
 */
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal interface IContentStore
    {
        void SaveContent(Content content, string folderName);
        Content LoadContent(string folderName);
        bool ContainsContent(string folderName);
    }
}
