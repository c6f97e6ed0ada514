/*
 * Payload-free MvvmCross message: subscribers learn only that the sessions changed and must read
 * any details from elsewhere.
 */
using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    public class SessionManagerSessionsUpdated : MvxMessage
    {
        public SessionManagerSessionsUpdated(object sender) : base(sender)
        {
        }
    }
}
