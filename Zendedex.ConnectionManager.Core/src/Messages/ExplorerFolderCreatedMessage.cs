/*
 * MvvmCross message that names the repository and the folder involved in a creation, both stored
 * exactly as passed to the constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class ExplorerFolderCreatedMessage : MvxMessage
    {
        public ExplorerFolderCreatedMessage(object sender, string repositoryId, string folderId) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
        }

        public string RepositoryId { get; }

        public string FolderId { get; }
    }
}
