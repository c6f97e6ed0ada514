namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// OnlyInFullscreen is 0 and the default.
    /// </summary>
    public enum WindowsShortcutsMode
    {
        OnlyInFullscreen,
        OnRemoteComputer,
        OnThisComputer,
        // Names the WPF program (005) uses (KeyboardHookMode 2 and 1).
        Default = OnlyInFullscreen,
        RemoteServer = OnRemoteComputer
    }
}
