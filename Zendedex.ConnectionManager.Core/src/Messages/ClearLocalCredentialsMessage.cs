/*
 * Payload-free MvvmCross message: subscribers receive only the sender object and no credential
 * data.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class ClearLocalCredentialsMessage : MvxMessage
    {
        public ClearLocalCredentialsMessage(object sender) : base(sender)
        {
        }
    }
}
