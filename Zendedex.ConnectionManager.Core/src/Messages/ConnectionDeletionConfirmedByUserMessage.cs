/*
 * MvvmCross message that carries its sender and a single repository identifier, set once at
 * construction and not validated.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class ConnectionDeletionConfirmedByUserMessage : MvxMessage
    {
        public ConnectionDeletionConfirmedByUserMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; }
    }
}
