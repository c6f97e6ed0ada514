namespace Zendedex.ConnectionManager.SecretServer.Constants
{
    /// <summary>
    /// Values shared by the secrets-server client and its callers.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Media type of the JSON bodies the client sends.
        /// </summary>
        public const string ContentType = "application/json";

        /// <summary>
        /// Lower-case names of the secret fields that hold the computer a launcher connects to.
        /// </summary>
        public const string LauncherConnectPropertyName = "machine";

        public const string LauncherRdpPropertyName = "server";

        public const string LauncherSshPropertyName = "host";

        /// <summary>
        /// This program's version, as it names itself to the server.
        /// </summary>
        public static readonly string CurrentVersion = typeof(Constants).Assembly.GetName().Version.ToString();
    }
}
