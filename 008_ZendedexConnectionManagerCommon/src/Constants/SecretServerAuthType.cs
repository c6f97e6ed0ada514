namespace Zendedex.ConnectionManager.Common.Constants
{

    /// <summary>
    /// Web is 0 and the default.
    /// </summary>
    public enum SecretServerAuthType
    {
        Web,
        Local
    }
}
