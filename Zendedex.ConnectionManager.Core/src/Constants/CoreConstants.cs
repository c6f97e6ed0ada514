using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Core.Constants
{
    /// <summary>Error text keys (ErrorMessages).</summary>
    public static class Errors
    {
        public const string UnableToCreateReports = "UnableToCreateReports";
    }

    public static class ExceptionMessages
    {
        public const string IncompatibleFolder = "The folder does not fit this import.";
    }

    /// <summary>Text keys of the secret-access errors the server reports (AccessSecretError names).</summary>
    public static class SecretAccessTextKeys
    {
        public const string AccessSecretError = "AccessSecretError";
        public const string LocalizedValidationKeyPassphrase = "AccessSecretError";
    }

    public static class ViewIdentifiers
    {
        public const string NotificationDialog = "NotificationDialog";
    }
}

namespace Zendedex.ConnectionManager.Core
{
    using Zendedex.ConnectionManager.Common.Constants;

    /// <summary>URL pieces of the protocol handler's requests.</summary>
    public static class ApplicationConstants
    {
        public const string SecretsUrlEnding = "/secrets";
        public const string SecretsUrlEndingPrefix = "/api/v";
        public const string SecretsUrlEndingPostFix = "/secrets";
        /// <summary>
        /// A loopback address, redirected to the name a local server's certificate carries; any
        /// other https address is left as it is.
        /// </summary>
        public const string AdvanceHttpsRedirection = "https://127.0.0.1";
        public const string AdvanceLocalHostHttpsRedirection = "https://localhost";
    }

    public static class ConnectionManagerConstants
    {
        /// <summary>Part of the local repository's id.</summary>
        public const string LocalConstant = "Local";

        public static string NewFolderName() => "New Folder";
    }

    public static class SecretServerConstants
    {
        public static class LogMessages
        {
            public const string ExplorerFormatError = "Explorer failed to show the content: {0}";
        }
    }

    public enum ExtendedPasteType
    {
        CutCopyType,
        MoveType
    }

    public enum FolderType
    {
        Shared,
        Personal
    }

    public enum RdpHandlerOption
    {
        Internal,
        External
    }

    public enum RepositoryEntitySortColumn
    {
        Name
    }

    public enum RequestStatus
    {
        Failed,
        Success
    }

    public enum EventType
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error
    }

    public enum ImportCancelConfirmation
    {
        Confirm,
        Cancel
    }
}
