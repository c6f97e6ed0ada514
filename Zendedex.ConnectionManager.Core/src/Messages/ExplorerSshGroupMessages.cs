using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    /// <summary>
    /// Published by the explorer after it copied entries to the clipboard (ExplorerViewModelBase.MenuActions).
    /// </summary>
    public class FolderCutCopyMessage : MvxMessage
    {
        public FolderCutCopyMessage(object sender) : base(sender)
        {
        }
    }

    /// <summary>
    /// Published by the explorer after it opened an SSH group for the secrets of a folder
    /// (ExplorerViewModelBase.MenuActions); the id is the folder's.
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
