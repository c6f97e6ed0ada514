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
    }
}
