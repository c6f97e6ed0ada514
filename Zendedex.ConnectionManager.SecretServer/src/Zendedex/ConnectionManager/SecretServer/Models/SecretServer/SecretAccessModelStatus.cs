namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The state an access request is changed to.
    /// </summary>
    public enum SecretAccessModelStatus
    {
        Canceled
    }
}
