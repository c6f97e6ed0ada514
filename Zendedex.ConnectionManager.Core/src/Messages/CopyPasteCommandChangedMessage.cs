/*
 * Payload-free MvvmCross message: subscribers receive only the sender object and no command state.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class CopyPasteCommandChangedMessage : MvxMessage
    {
        public CopyPasteCommandChangedMessage(object sender) : base(sender)
        {
        }
    }
}
