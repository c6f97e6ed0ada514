/*
 * MvvmCross messenger message that carries a session and an error text to subscribers; the session
 * cannot change after construction, but ErrorMessage stays writable.
 */
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common;

namespace Zendedex.ConnectionManager.SecretServer.Messages
{
    public class EndSecretServerSessionMessage : MvxMessage
    {
        public EndSecretServerSessionMessage(object sender, ISecretSession session, string message)
            : base(sender)
        {
            Session = session;
            ErrorMessage = message;
        }

        public ISecretSession Session { get; private set; }
        public string ErrorMessage { get; set; }
    }
}
