/*
 * MvvmCross messenger message that carries a repository id, set only in the constructor because
 * the setter is private.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Common.Messages
{
    public class RepositoryCreatedMessage:MvxMessage
    {
        public RepositoryCreatedMessage(object sender,string repositoryId):base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
