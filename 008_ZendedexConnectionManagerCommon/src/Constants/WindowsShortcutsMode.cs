namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// OnlyInFullscreen is 0 and the default.
    /// </summary>
    public enum WindowsShortcutsMode
    {
        OnlyInFullscreen,
        OnRemoteComputer,
        OnThisComputer
    }
}
