namespace Zendedex.ConnectionManager.Common.Constants
{

    /// <summary>
    /// Local is 0 and the default.
    /// </summary>
    public enum SecretRepositoryType
    {
        Local,
        SecretServer
    }
}
