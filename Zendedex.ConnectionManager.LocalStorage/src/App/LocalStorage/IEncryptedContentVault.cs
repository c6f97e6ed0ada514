/*
 * Saves and loads by folder and file name as IEncryptedContentStore does, plus a check that takes
 * only the folder.
 */
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal interface IEncryptedContentVault
    {
        void SaveEncryptedContent(Content content, string folderName, string fileName);
        Content LoadEncryptedContent(string folderName, string fileName);
        bool ContainsEncryptedContent(string folderName);
    }
}
