/*
 * Payload-free MvvmCross message that tells subscribers local storage has loaded and carries only
 * the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class LocalStorageLoadedMessage : MvxMessage
    {
        public LocalStorageLoadedMessage(object sender) : base(sender)
        {
        }
    }
}
