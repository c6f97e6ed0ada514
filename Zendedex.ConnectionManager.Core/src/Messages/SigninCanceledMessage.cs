/*
 * Payload-free MvvmCross message that signals a canceled sign-in and carries only its sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class SigninCanceledMessage : MvxMessage
    {
        public SigninCanceledMessage(object sender) : base(sender)
        {
        }
    }
}
