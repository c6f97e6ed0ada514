/*
 * MvvmCross messenger message that carries the identifier of the locked repository, which is
 * read-only after construction.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.SecretServer.Messages
{
    public class RepositoryLockedMessage : MvxMessage
    {
        public RepositoryLockedMessage(object sender, string repositoryId)
            : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
