namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// UnknownMode is first, so it is the default value.
    /// </summary>
    public enum ApplicationMode
    {
        UnknownMode,
        LocalStorageMode,
        SecretServerMode,
        ProtocolHandlerMode,
        Thin,
        UpgradePassword,
        Manage
    }
}
