/*
 * MvvmCross message for a tab selection, whose optional sidebar node model Type stays null when it
 * is omitted.
 */
using MvvmCross.Plugin.Messenger;
using System;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class TabItemSelectedMessage : MvxMessage
    {
        public TabItemSelectedMessage(object sender, Type sidebarNodeModel = null) : base(sender)
        {
            SidebarNodeModel = sidebarNodeModel;
        }

        public Type SidebarNodeModel { get; }
    }
}
