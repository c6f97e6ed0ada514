/*
 * MvvmCross messenger message that carries the identifier of the unlocked repository, which cannot
 * be changed once constructed.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.SecretServer.Messages
{
    public class RepositoryUnlockedMessage : MvxMessage
    {
        public RepositoryUnlockedMessage(object sender, string repositoryId)
            : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
