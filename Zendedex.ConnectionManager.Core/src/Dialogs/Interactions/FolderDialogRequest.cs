using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Folder dialog request: the repositories to offer folders from and the parent folder id they
    /// are read under.
    /// </summary>
    public class FolderDialogRequest : RepositoryEntityRequest
    {
        public IEnumerable<ISecretRepositoryAdapter> RepositoryAdapters { get; set; } = new List<ISecretRepositoryAdapter>();
        public string ParentId { get; set; }
    }
}
