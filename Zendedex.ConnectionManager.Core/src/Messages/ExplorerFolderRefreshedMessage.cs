/*
 * MvvmCross message that names the repository and the refreshed folder, both kept read-only
 * exactly as they were passed to the constructor.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class ExplorerFolderRefreshedMessage : MvxMessage
    {
        public ExplorerFolderRefreshedMessage(object sender, string repositoryId, string folderId) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
        }

        public string RepositoryId { get; }

        public string FolderId { get; }
    }
}
