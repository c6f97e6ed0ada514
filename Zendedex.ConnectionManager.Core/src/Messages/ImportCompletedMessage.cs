/*
 * MvvmCross message that gives subscribers the repository and the folder targeted by an import,
 * together with the list of resulting entities.
 */
using Zendedex.ConnectionManager.Common.Models;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class ImportCompletedMessage : MvxMessage
    {
        public ImportCompletedMessage(object sender, string repositoryId, string folderId, List<SecretRepositoryEntity> result) : base(sender)
        {
            RepositoryId = repositoryId;
            FolderId = folderId;
            ImportResult = result;
        }

        public string RepositoryId { get; }

        public string FolderId { get; }

        /// <summary>
        /// Only the list reference is stored, so the publisher and every subscriber share the same
        /// list instance.
        /// </summary>
        public List<SecretRepositoryEntity> ImportResult { get; }
    }
}
