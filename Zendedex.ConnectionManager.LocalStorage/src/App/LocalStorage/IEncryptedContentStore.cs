/*
 * Saves and loads encrypted Content addressed by folder and file name; it has no presence check.
 */
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal interface IEncryptedContentStore
    {
        void SaveEncryptedContent(Content content, string folderName, string fileName);
        Content LoadEncryptedContent(string folderName, string fileName);
    }
}
