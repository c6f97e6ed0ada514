/*
 * Saves and loads one Content object; its methods take no file arguments, while format, password
 * and file name are settable properties.
 */
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal interface IContentFileStore
    {
        DataFormatType DataFormatType { get; set; }
        string Password { get; set; }
        string FileName { get; set; }

        void SaveContent(Content content);
        Content LoadContent();
    }
}
