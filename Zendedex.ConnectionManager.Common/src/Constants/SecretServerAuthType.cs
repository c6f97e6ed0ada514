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
        Passphrase = Local,
        // The secrets-server client's names (010): a user name and password, or a token from the web login.
        UsernameAndPassword = Local,
        Token = Web,
        // Names the core (009) uses.
        UserPassword = Local,
        UsernamePassword = Local,
        Integrated = 100,
        IntegratedSSO = Integrated,
        Cookie = 101,
        EmptyValue = 102
    }
}
