/*
 * MvvmCross message that carries the identifier of the repository whose unlocking has started,
 * exactly as it was given.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class RepositoryUnlockingStartedMessage : MvxMessage
    {
        public RepositoryUnlockingStartedMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; }
    }
}
