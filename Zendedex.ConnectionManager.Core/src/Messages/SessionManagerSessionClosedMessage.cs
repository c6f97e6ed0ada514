using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.Messages
{
    /// <summary>
    /// Sealed MvvmCross message that carries a closed session's identifier and its group
    /// identifier; the constructor's groupId parameter becomes SecretGroupId.
    /// </summary>
    public sealed class SessionManagerSessionClosedMessage : MvxMessage
    {
        public SessionManagerSessionClosedMessage(object sender, string sessionId, string groupId) : base(sender)
        {
            SessionId = sessionId;
            SecretGroupId = groupId;
        }

        public string SessionId { get; }

        public string SecretGroupId { get; }
    }
}
