namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Macos is 0 and the default.
    /// </summary>
    public enum OsType
    {
        Macos,
        Windows
    }
}
