namespace Zendedex.ConnectionManager.Common.Constants
{

    /// <summary>
    /// Local is 0 and the default.
    /// </summary>
    public enum SecretRepositoryType
    {
        Local,
        SecretServer,
        // Names the core (009) uses.
        LocalRepository = Local,
        IsExternalRepository = 100,
        // Name the WPF program (005) uses.
        LocalStorage = Local
    }
}
