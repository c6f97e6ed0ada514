/*
 * MvvmCross message that names the repository and the secret removed from the recent list, both
 * read-only after construction.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class RecentSecretDeletedMessage : MvxMessage
    {
        public RecentSecretDeletedMessage(object sender, string repositoryId, string secretId) : base(sender)
        {
            RepositoryId = repositoryId;
            SecretId = secretId;
        }

        public string RepositoryId { get; }

        public string SecretId { get; }
    }
}
