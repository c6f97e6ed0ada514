/*
 * Payload-free MvvmCross message that carries only its sender, used to signal exit in silent mode.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class AppExitInSilentModeMessage : MvxMessage
    {
        public AppExitInSilentModeMessage(object sender) : base(sender)
        {
        }
    }
}
