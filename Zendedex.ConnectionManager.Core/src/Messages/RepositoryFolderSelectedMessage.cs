/*
 * MvvmCross message for a repository folder selection in which every argument after the sender is
 * optional.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class RepositoryFolderSelectedMessage : MvxMessage
    {
        /// <summary>
        /// Omitted identifiers stay null and both force flags default to false, so a message built
        /// from the sender alone names no folder and requests no forced update.
        /// </summary>
        public RepositoryFolderSelectedMessage(object sender, string repositoryId = null, string folderId = null, bool forceFolderUpdate = false, bool forceRepositoryUpdate = false) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
            ForceFolderUpdate = forceFolderUpdate;
            ForceRepositoryUpdate = forceRepositoryUpdate;
        }

        public string RepositoryId { get; }

        public string FolderId { get; }

        public bool ForceFolderUpdate { get; }

        public bool ForceRepositoryUpdate { get; }
    }
}
