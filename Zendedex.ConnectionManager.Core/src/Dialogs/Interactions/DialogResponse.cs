/*
 * Request and response models that carry data into and out of the connection manager's dialogs.
 * Each response type derives from DialogResultResponse, either directly or through
 * SecretServerDialogResponse, and adds the values the dialog returns. Request types hold the input
 * a dialog is opened with. RdpSecretRequest takes its folder context from RepositoryEntityRequest,
 * and ReconnectingSecretServerDialogRequest takes its repository from SecretServerDialogRequest.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.ExternalStorage.Models;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Carries both a folder list and a single folder, so the dialog can return one result or
    /// several.
    /// </summary>
    public class FolderDialogResponse:DialogResultResponse
    {
        public List<SecretFolder> Folders { get; set; }
        public SecretFolder Folder { get; set; }
    }

    public class GlobalUserSettingsDialogRequest
    {
        public UserSettings UserSettings { get; set; }
    }

    public class ImportCsvResponse:DialogResultResponse
    {
        public CsvFile CsvFile { get; set; }
    }

    public class ImportRdpResponse : DialogResultResponse
    {
        public RdpFiles RdpFiles { get; set; }
    }

    public class LauncherPromptFieldValueRequest
    {
        public string FieldName { get; set; }
        public bool IsMultiValueField { get; set; }
        public string[] Values { get; set; }
        /// <summary>
        /// The internal setter means only code in this assembly can assign categorized values,
        /// while outside callers can still read them.
        /// </summary>
        public CategorizedValue[] CategorizedValues { get; internal set; }
    }

    public class LauncherPromptFieldValueResponse : DialogResultResponse
    {
        public string Value { get; set; }
    }

    public class LocalDrivesRequest
    {
        public bool ShareDrives { get; set; }
        public List<string> Drives { get; set; }
    }

    /// <summary>
    /// Has the same two properties as LocalDrivesRequest, so the drive-sharing choice and drive
    /// list come back in the shape they were sent in.
    /// </summary>
    public class LocalDrivesResponse : DialogResultResponse
    {
        public bool ShareDrives { get; set; }
        public List<string> Drives { get; set; }
    }

    public class LoginLocalStorageDialogRequest
    {
        public string FileName { get; set; }
    }

    public class LoginLocalStorageDialogResponse:DialogResultResponse
    {
        public bool NeedCreateLocalStorage { get; set; }
    }

    /// <summary>
    /// Inherits ParentFolder, RootFolder and DifferentParentFolders, so an RDP secret dialog gets
    /// both its secrets and the folder context they belong to.
    /// </summary>
    public class RdpSecretRequest:RepositoryEntityRequest
    {
        public UserSettings UserSettings { get; set; }
        public List<RdpSecret> Secrets { get; set; }
        public RdpSecret Secret { get; set; }
    }

    public class RdpSecretResponse : DialogResultResponse
    {
        public List<RdpSecret> Secrets { get; set; }
        public RdpSecret Secret { get; set; }
    }

    /// <summary>
    /// Adds the existing connection to the repository inherited from SecretServerDialogRequest.
    /// </summary>
    public sealed class ReconnectingSecretServerDialogRequest : SecretServerDialogRequest
    {
        public ISecretServerConnection SecretServerConnection { get; set; }
    }

    public class ReconnectingSecretServerDialogResponse : DialogResultResponse
    {
        public bool NeedToCreateNewConnection { get; set; }
    }

    public class RepositoryEntityRequest
    {
        public bool DifferentParentFolders { get; set; }
        public SecretFolder ParentFolder { get; set; }
        /// <summary>Folder the console dialogs list from.</summary>
        public SecretFolder RootFolder { get; set; }
    }

    /// <summary>
    /// Returns a connection together with the repository and dialog result inherited through
    /// SecretServerDialogResponse.
    /// </summary>
    public class SecretServerConnectDialogResponse: SecretServerDialogResponse
    {
        public ISecretServerConnection Connection { get; set; }

    }

    public class SecretServerDialogRequest
    {
        public SecretServerRepository Repository { get; set; }
    }

    public class SecretServerDialogResponse: DialogResultResponse 
    {
        public SecretServerRepository Repository { get; set; }
    }

    /// <summary>
    /// Holds the success and failure counts shown after an import, along with two file paths.
    /// </summary>
    public class ImportNotifyDialogRequest
    {
        public int SuccessCount { get; set; }
        public int FailedCount { get; set; }
        public string PathToDefaults { get; set; }
        public string PathToFailed { get; set; }
    }
}
