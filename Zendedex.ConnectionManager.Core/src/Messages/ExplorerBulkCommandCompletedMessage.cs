/*
 * MvvmCross message that reports a finished bulk explorer command in one repository. The
 * identifier and command type are fixed at construction, while both folder lists are set
 * afterwards and may stay unset.
 */
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Constants;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class ExplorerBulkCommandCompletedMessage : MvxMessage
    {
        public ExplorerBulkCommandCompletedMessage(object sender, string repositoryId, ItemCommandType commandType) : base(sender)
        {
            RepositoryId = repositoryId;
            CommandType = commandType;
        }

        public string RepositoryId { get; }

        public ItemCommandType CommandType { get; }

        public List<SecretFolder> DeletedFolders { get; set; }

        public List<SecretFolder> AddedOrUpdatedFolders { get; set; }

        /// <summary>
        /// Each command type is tested against its own list: Delete against deleted folders, Copy
        /// against added or updated ones, and Cut against either. Any other command type gives
        /// false, and Cut with only added folders gives true.
        /// </summary>
        public bool HasFolders =>
            (CommandType == ItemCommandType.Delete && !DeletedFolders.IsNullOrEmpty()) ||
            (CommandType == ItemCommandType.Cut && (!DeletedFolders.IsNullOrEmpty() || !AddedOrUpdatedFolders.IsNullOrEmpty())) ||
            (CommandType == ItemCommandType.Copy && !AddedOrUpdatedFolders.IsNullOrEmpty());
    }
}
