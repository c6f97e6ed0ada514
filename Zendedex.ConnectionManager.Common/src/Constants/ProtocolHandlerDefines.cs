namespace Zendedex.ConnectionManager.Common.Constants
{
    public static class ProtocolHandlerDefines
    {
        /// <summary>
        /// These are static fields rather than constants, so assignments to them are seen by every
        /// caller.
        /// </summary>
        public static string ProtocolHandlerFolderName = "Protocol Handler";
        public static string ProtocolHandlerFileExtension = ".tpk";

        // Keys of a protocol-handler request file (a JSON object of strings), named as the secret
        // server's launch record names them.
        public const string TargetUrl = "url";
        public const string Guid = "guid";
        public const string SessionGuid = "sessionGuid";
        public const string LauncherType = "launcherType";
        public const string ApiVersion = "apiVersion";
        public const string JitAccessReasonGuid = "jitAccessReasonGuid";
    }
}
