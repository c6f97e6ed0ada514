namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Any is last and sits with the concrete types.
    /// </summary>
    public enum SecretType
    {
        Recent,
        Rdp,
        Ssh,
        SecretServer,
        SecretServerUnknown,
        ExternalApplication,
        Any
    }
}
