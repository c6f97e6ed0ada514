/*
 * Repository-entity request that adds a target path and a secret folder.
 */
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class CreateFolderRequest : RepositoryEntityRequest
    {
        public string TargetPath { get; set; }
        public SecretFolder Folder { get; set; }
    }
}
