namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Local is 0 and therefore the default.
    /// </summary>
    public enum AudioResources
    {
        Local,
        Remote,
        Disabled,
        AllowAudioOutput = Local,
        DisableAudio = Disabled,
        // Name the WPF program (005) uses (AudioRedirectionMode 2: no sound).
        Ignore = Disabled
    }
}
