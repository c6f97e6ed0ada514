namespace Zendedex.ConnectionManager.Core.Configuration
{
    /// <summary>
    /// Fixed ids and names of the storages the session manager knows without a repository.
    /// </summary>
    public static class AppSettings
    {
        public const string LocalStorageSourceId = "Local";
        public const string LocalStorageName = "Local Storage";
        public const string ExternalDefaultSourceId = "External";
        public const string ExternalDefaultStorageName = "External Storage";
    }
}

namespace Zendedex.ConnectionManager.Core
{
    /// <summary>
    /// Session settings the session manager reads when it opens a session.
    /// </summary>
    public static class AppConfiguration
    {
        public static bool ClosePreviousSessionForEachConnection { get; set; }
        public static int SessionReconnectRetryCount { get; set; } = 3;
        public static int SessionReconnectDelay { get; set; } = 5000;
        public static RdpHandlerOption RdpHandler { get; set; } = RdpHandlerOption.Internal;
    }
}
