namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>State of a session as the session manager tracks it.</summary>
    public enum SessionStatus
    {
        OpenedSession,
        ConnectedClient,
        Idle,
        Inactive,
        Reconnect
    }

    /// <summary>Why a secret server session ended (kept in the ending exception's Data).</summary>
    public enum SessionEndReason
    {
        Unknown,
        ClosedByUser,
        Inactivity,
        LeaseExpired,
        Terminated
    }
}
