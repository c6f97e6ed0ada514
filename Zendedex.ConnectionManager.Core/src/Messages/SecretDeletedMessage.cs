/*
 * MvvmCross message that names the repository and the deleted secret, both stored exactly as
 * passed to the constructor without checks.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class SecretDeletedMessage : MvxMessage
    {
        public SecretDeletedMessage(object sender, string repositoryId, string secretId) : base(sender)
        {
            RepositoryId = repositoryId;
            SecretId = secretId;
        }

        public string RepositoryId { get; }

        public string SecretId { get; }
    }
}
