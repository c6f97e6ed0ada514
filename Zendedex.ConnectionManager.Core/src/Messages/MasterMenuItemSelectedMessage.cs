/*
 * Sealed MvvmCross message that pairs a repository identifier with the sidebar node model picked
 * from the master menu.
 */
using MvvmCross.Plugin.Messenger;
using System;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public sealed class MasterMenuItemSelectedMessage : MvxMessage
    {
        public MasterMenuItemSelectedMessage(object sender, string repositoryId, Type sidebarNodeModel) : base(sender)
        {
            RepositoryId = repositoryId;
            SidebarNodeModel = sidebarNodeModel;
        }

        public string RepositoryId { get; }

        /// <summary>
        /// This holds a System.Type and not an instance, so subscribers compare or resolve it
        /// themselves.
        /// </summary>
        public Type SidebarNodeModel { get; }
    }
}
