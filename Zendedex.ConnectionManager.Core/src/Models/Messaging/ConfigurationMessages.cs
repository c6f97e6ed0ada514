using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Core.Models.Messaging
{
    /// <summary>The restrictions on changing the configuration have changed (a configuration page was opened or closed).</summary>
    public class RestrictionsToConfigurationChangedMessage : MvxMessage
    {
        public RestrictionsToConfigurationChangedMessage(object sender) : base(sender)
        {
        }
    }

    /// <summary>The secrets of the repositories of one type have changed.</summary>
    public class KeyediSecretsChangeMessage : MvxMessage
    {
        public KeyediSecretsChangeMessage(object sender, SecretRepositoryType repositoryType) : base(sender)
        {
            RepositoryType = repositoryType;
        }

        public SecretRepositoryType RepositoryType { get; }
    }
}
