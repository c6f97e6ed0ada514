/*
 * MvvmCross messenger message that carries a repository id, fixed at construction through a
 * private setter.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Common.Messages
{
    public class RepositoryDeletedMessage:MvxMessage
    {
        public RepositoryDeletedMessage(object sender,string repositoryId):base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
