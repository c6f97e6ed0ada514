namespace Zendedex.ConnectionManager.Common.Constants
{

    /// <summary>
    /// Web is 0 and the default.
    /// </summary>
    public enum SecretServerAuthType
    {
        Web,
        Local,

        // The user name and password login of older local data files (007 upgrade).
        Passphrase = Local
    }
}
