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
        Manage,
        // Modes the core (009) names.
        UserLocked,
        UsingOtp,
        NewOtp,
        WaitForOtp,
        StandAlone,
        LoadConfigurationFromLocalStorage,
        Initialization,
        WaitForUnlockLocalStorage,
        WaitForSelection,
        Unlocked,
        Locked,
        NoRepositoriesConfigured,
        LocationNotSelected,
        SecretServerOffline,
        Local,
        LocalFile,
        ExternalStorage,
        Memory,
        Personal,
        Interactive,
        Silent,
        IMC,
        Ad,
        None = UnknownMode,
        unknown = UnknownMode,
        // Name the WPF program (005) uses for the mode --locked starts in (AppStart sets Silent).
        Lock = Silent
    }
}
