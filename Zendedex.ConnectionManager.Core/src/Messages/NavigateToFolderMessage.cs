/*
 * MvvmCross message that asks for navigation and carries the repository and target folder
 * identifiers exactly as they were given.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class NavigateToFolderMessage : MvxMessage
    {
        public NavigateToFolderMessage(object sender, string repositoryId, string folderId) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
        }

        public string RepositoryId { get; }

        public string FolderId { get; }
    }
}
