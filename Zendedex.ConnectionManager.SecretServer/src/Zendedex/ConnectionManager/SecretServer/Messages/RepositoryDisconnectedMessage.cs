/*
 * MvvmCross messenger message that carries only the identifier of the disconnected repository,
 * fixed once constructed.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.SecretServer.Messages
{
    public class RepositoryDisconnectedMessage : MvxMessage
    {
        public RepositoryDisconnectedMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
