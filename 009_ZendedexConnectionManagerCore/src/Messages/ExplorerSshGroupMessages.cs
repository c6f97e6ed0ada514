using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    /// <summary>
    /// Published by the explorer after it copied entries to the clipboard (ExplorerViewModelBase.5).
    /// </summary>
    public class FolderCutCopyMessage : MvxMessage
    {
        public FolderCutCopyMessage(object sender) : base(sender)
        {
        }
    }

    /// <summary>
    /// Published by the explorer after it opened an SSH group for the secrets of a folder
    /// (ExplorerViewModelBase.5); the id is the folder's.
    /// </summary>
    public class SshGroupCreatedMessage : MvxMessage
    {
        public SshGroupCreatedMessage(object sender, string folderId) : base(sender)
        {
            FolderId = folderId;
        }

        public string FolderId { get; }
    }
}
