/*
 * MvvmCross message that carries the identifier of the repository whose unlocking was canceled,
 * exactly as it was given.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class RepositoryUnlockingCanceledMessage : MvxMessage
    {
        public RepositoryUnlockingCanceledMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; }
    }
}
