namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Macos is 0 and the default.
    /// </summary>
    public enum OsType
    {
        Macos,
        Windows,

        // Other spellings of Macos used by the local storage (007).
        Mac = Macos,
        MacOs = Macos,
        OSX = Macos
    }
}
