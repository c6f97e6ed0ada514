/*
 * MvvmCross message that carries the identifier of the repository whose connection settings
 * changed, exactly as it was given.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class RepositoryConnectionSettingsChangedMessage : MvxMessage
    {
        public RepositoryConnectionSettingsChangedMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; }
    }
}
