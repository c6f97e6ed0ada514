/*
 * MvvmCross message that names the repository and the renamed folder, both stored exactly as
 * passed to the constructor without any checks.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class ExplorerFolderRenamedMessage : MvxMessage
    {
        public ExplorerFolderRenamedMessage(object sender, string repositoryId, string folderId) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
        }

        public string RepositoryId { get; }

        public string FolderId { get; }
    }
}
