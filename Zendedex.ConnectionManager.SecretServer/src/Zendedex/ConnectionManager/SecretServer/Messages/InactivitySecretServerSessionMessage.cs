/*
 * MvvmCross messenger message about session inactivity. It carries the session and two minute
 * counts, InactivityMinutes and UserActionTimeoutMinutes, stored exactly as passed with no range
 * check. The session is fixed after construction, but both counts can later be changed by any
 * holder of the message.
 */
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common;

namespace Zendedex.ConnectionManager.SecretServer.Messages
{
    public class InactivitySecretServerSessionMessage : MvxMessage
    {
        public InactivitySecretServerSessionMessage(object sender, ISecretSession session, int inactivityMinutes, int userActionTimeoutMinutes)
            : base(sender)
        {
            Session = session;
            InactivityMinutes = inactivityMinutes;
            UserActionTimeoutMinutes = userActionTimeoutMinutes;
        }

        public ISecretSession Session { get; private set; }
        public int InactivityMinutes { get; set; }
        public int UserActionTimeoutMinutes { get; set; }
    }
}
