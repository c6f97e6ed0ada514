/*
 * MvvmCross messenger message with no payload beyond the sender it passes to MvxMessage.
 */
using MvvmCross.Plugin.Messenger;
using System;

namespace Zendedex.ConnectionManager.Common.Messages
{
    public class LocalStorageUnloadedMessage : MvxMessage
    {
        public LocalStorageUnloadedMessage(Object sender) : base(sender)
        {
        }
    }
}
