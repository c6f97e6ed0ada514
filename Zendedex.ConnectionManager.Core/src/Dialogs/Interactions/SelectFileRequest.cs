using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Defines the data that should be sent to the view so that a file or file or directory can be selected
    /// </summary>
    public class SelectFileRequest
    {
        public SelectFileRequest()
        {
            
        }
        /// <summary>
        /// Every property keeps its default until the caller sets it, so FileExtensions may be
        /// null.
        /// </summary>
        public bool IsMultipleSelectAllowed { get; set; }
        public bool IsSelectDirectories { get; set; }
        public List<string> FileExtensions { get; set; }

        /// <summary>
        /// The name is spelled as it stands, and views bind to it by that spelling, so renaming it
        /// breaks them.
        /// </summary>
        public string DefaultFileExtenison { get; set; }
        /// <summary>
        /// When true the view should show a save dialog instead of an open dialog.
        /// </summary>
        public bool IsFileSaveDialog { get; set; }

        public string ActionButtonTitle { get; set; }

        public string TextFieldLabel { get; set; }
    }
}
