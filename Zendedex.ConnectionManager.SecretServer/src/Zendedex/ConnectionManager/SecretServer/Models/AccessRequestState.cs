namespace Zendedex.ConnectionManager.SecretServer.Models
{
    /// <summary>
    /// The state of an access request.
    /// </summary>
    public enum AccessRequestState
    {
        Pending,
        Canceled
    }
}
