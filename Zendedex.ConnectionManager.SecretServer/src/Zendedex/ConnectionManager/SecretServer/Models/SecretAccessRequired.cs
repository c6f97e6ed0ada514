namespace Zendedex.ConnectionManager.SecretServer.Models
{
    /// <summary>
    /// What a secret asks for before it can be viewed.
    /// </summary>
    public enum SecretAccessRequired
    {
        None,
        RequiresCheckout,
        RequiresApproval,
        RequiresComment,
        RequiresDoubleLockPassword,
        RequiresCheckoutAndComment
    }
}
