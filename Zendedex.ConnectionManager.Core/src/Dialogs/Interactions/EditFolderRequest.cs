using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Folders lists the choices offered; Folder is the one being edited.
    /// </summary>
    public class EditFolderRequest : FolderDialogRequest
    {
        public List<SecretFolder> Folders { get; set; }
        public SecretFolder Folder { get; set; }
        /// <summary>Where the folder sits (repository name and parent path), shown by the dialog.</summary>
        public string TargetPath { get; set; }
    }
}
