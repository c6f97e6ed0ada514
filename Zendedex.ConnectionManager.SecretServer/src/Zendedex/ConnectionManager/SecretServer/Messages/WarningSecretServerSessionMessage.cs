/*
 * MvvmCross messenger message that carries a session and a warning text; the session is fixed at
 * construction, while Message can be reassigned by subscribers.
 */
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common;

namespace Zendedex.ConnectionManager.SecretServer.Messages
{
    public class WarningSecretServerSessionMessage : MvxMessage
    {
        public WarningSecretServerSessionMessage(object sender, ISecretSession session, string message)
            : base(sender)
        {
            Session = session;
            Message = message;
        }

        public ISecretSession Session { get; private set; }
        public string Message { get; set; }
    }
}
