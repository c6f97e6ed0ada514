/*
 * Gathers the core's English texts and lookup keys into static classes of constants, plus a few
 * Get helpers that turn a key into localized text. The helpers all go through CoreText.Get. It
 * passes a class name (Strings, Resources, Localization or ErrorMessages) and the key to the
 * ILocalization registered with MvvmCross, and falls back to the key itself. A missing
 * registration or entry therefore shows the key instead of failing. Several constants are built
 * from others, such as UIResources, TplResources and SelectFileStrings. Since they are const,
 * referencing assemblies embed the value and need rebuilding when it changes.
 */
using System;
using System.Text.RegularExpressions;

namespace Zendedex.ConnectionManager.Core
{
    // English texts and text keys the core's classes read by name. Members written in nameof(..) or
    // handed to ILocalization.GetText are keys of the Resources text file (Localization/Text); the
    // others are shown as they stand.

    public static class Strings
    {
        public const string Unknown = "Unknown";
        public const string External = "External";
        public const string Inherited = "Inherited";
        public const string Login = "Login";
        public const string GridSecretsColumnDomain = "Domain";
        public const string GridSecretsColumnExpires = "Expires";
        public const string GridSecretsColumnLastAccess = "Last Accessed";
        public const string GridSecretsColumnLastModified = "Last Modified";
        public const string GridSecretsColumnLoginPlugin = "Login Plugin";
        public const string GridSecretsColumnNote = "Note";
        public const string GridSecretsColumnPath = "Path";
        public const string GridSecretsColumnPort = "Port";
        public const string GridSecretsColumnServer = "Server";
        public const string GridSecretsColumnSource = "Source";
        public const string GridSecretsColumnType = "Type";
        public const string GridSecretsColumnUser = "User";
        public const string GridSecretsColumnVersion = "Version";
        /// <summary>
        /// The three session texts cover one, many and no open sessions. Only the plural one holds
        /// {0}, so formatting it with 4 gives 4 sessions are open.
        /// </summary>
        public const string SessionCountTitleText = "1 session is open";
        public const string SessionsCountTitleText = "{0} sessions are open";
        public const string NoSessionCountTitleText = "No sessions are open";
        public const string SendKeystrokeText = "Send keystroke";
        public const string ConfirmConnectBulk = "Do you want to connect to all the selected connections?";
        /// <summary>
        /// These four values equal their member names, the form the Resources text file keys take
        /// in this class.
        /// </summary>
        public const string ConfirmationDialogExitCommandText = "ConfirmationDialogExitCommandText";
        public const string ConfirmationDialogExitCommandWarningText = "ConfirmationDialogExitCommandWarningText";
        public const string ConfigurationSecretServerConnectionWarning = "ConfigurationSecretServerConnectionWarning";
        public const string ContinueButton = "ContinueButton";
        public const string DataStorageDialog = "Data Storage";
        public const string PathUpdatedMessage = "The data folder has been updated.";
        public const string keepGoing = "Continue";
        /// <summary>
        /// Aliases of SelectFileStrings. The value is fixed at compile time from that class, so
        /// editing the source text changes both within this assembly.
        /// </summary>
        public const string RDPFileExtension = Dialogs.Interactions.SelectFileStrings.RDPFileExtension;
        public const string CSVFileExtension = Dialogs.Interactions.SelectFileStrings.CSVFileExtension;
        public const string PowershellScriptExtension = Dialogs.Interactions.SelectFileStrings.PowershellScriptExtension;
        public const string BashShellScriptExtension = Dialogs.Interactions.SelectFileStrings.BashShellScriptExtension;
        public const string VaultSSHKeyFileExtension = Dialogs.Interactions.SelectFileStrings.VaultSSHKeyFileExtension;
        public const string EncryptedKeyFileExtension = Dialogs.Interactions.SelectFileStrings.EncryptedKeyFileExtension;

        /// <summary>Text of a Strings key from the Resources text file; the key itself when the file lacks it.</summary>
        public static string Get(string key) => CoreText.Get(nameof(Strings), key);

        /// <summary>
        /// Same lookup as Get under another name. For ContinueButton, both return the Strings entry
        /// for it, or ContinueButton itself when there is none.
        /// </summary>
        public static string I18n(string key) => Get(key);

        /// <summary>
        /// nameof yields the plain member name, so FolderPath is Name, and it follows a rename of
        /// GridSecretItem.Name automatically.
        /// </summary>
        public static class ColumnDefinitions
        {
            // The root (repositories) list shows one column, the grid's first: the entry's name.
            public const string FolderPath = nameof(Managers.GridSecretItem.Name);
        }
    }

    /// <summary>Looks a text up through the registered ILocalization, falling back to the key.</summary>
    internal static class CoreText
    {
        /// <summary>
        /// Never throws. With no IoC provider, a null text or an empty text it returns the key. Any
        /// exception, for example from resolving an unregistered ILocalization, also yields the
        /// key.
        /// </summary>
        public static string Get(string typeName, string key)
        {
            try
            {
                // The service is resolved on every call rather than cached, so a registration made
                // after start-up is used as soon as it exists.
                var localization = MvvmCross.Mvx.IoCProvider?.Resolve<Localization.ILocalization>();
                var text = localization?.GetText(typeName, key);
                return string.IsNullOrEmpty(text) ? key : text;
            }
            catch (Exception)
            {
                return key;
            }
        }
    }

    /// <summary>
    /// Shown texts, apart from Get, which looks a key up under the Resources type name. The three
    /// values taken from UIResources and TplResources repeat those classes' texts.
    /// </summary>
    public static class Resources
    {
        public const string Ok = "OK";
        public const string Dialog_Yes = "Yes";
        public const string CannotValidateEntitiesEmpty = "There is nothing to validate.";
        public const string Connections_ConfirmRemove = "Do you want to remove the selected connections?";
        public const string ErrorComputerIsEmpty = "The computer name is empty.";
        public const string ErrorConnectingToRepository = "An error occurred while connecting to the repository.";
        public const string ExternalAppCloseDialogMessage = "Do you want to close the external application?";
        public const string InvalidPromptValue = UIResources.InvalidPromptValue;
        public const string InvalidPromptValue_Detail = UIResources.InvalidPromptValue_Detail;
        public const string LaunchSecretFailed = UIResources.LaunchSecretFailed;
        public const string SecretCheckedOutWarning = "The secret is checked out.";
        public const string SecretRequestThrottleCountExceed = "Too many requests for this secret; try again later.";
        public const string SecretsFolder = "Secrets";
        public const string ServiceConnectionLocked = "The connection to the service is locked.";
        /// <summary>
        /// A format text whose {0} the caller fills, so formatting it with Timeout gives Unhandled
        /// exception: Timeout.
        /// </summary>
        public const string UnhandledExceptionalMessageFormat = TplResources.UnhandledExceptionalMessageFormat;
        public const string YourSecretApprovalHasExpired = "Your approval to access this secret has expired.";
        public const string PublicKeyFingerprintMessageTile = "The server's host key is not known. Do you trust this key?";

        public static string Get(string key) => CoreText.Get(nameof(Resources), key);

        /// <summary>
        /// Resources.Resource is a different class from the top-level Resource below. Inside
        /// Resources, the simple name Resource resolves to this nested one.
        /// </summary>
        public static class Resource
        {
            public const string Error_StringIsEmpty = "The value must not be empty.";
        }

        /// <summary>
        /// Default captions for the choice, confirmation and notice dialogs; the first, second and
        /// third option labels read Yes, No and Cancel.
        /// </summary>
        public static class Localisation
        {
            public const string AlternateChoiceDialogInfo = "Please choose one of the options.";
            public const string ChoiceDialogInfo = "Please choose an option.";
            public const string ConfirmationDialogInfo = "Please confirm.";
            public const string ErrorHasOccured = "An error has occurred";
            public const string WarningHasOccured = "Warning";
            public const string ButtonLabelOk = "OK";
            public const string ButtonLabelCancel = "Cancel";
            public const string ButtonLabelFirstOption = "Yes";
            public const string ButtonLabelSecondOption = "No";
            public const string ButtonLabelThirdOption = "Cancel";
        }
    }

    /// <summary>
    /// Used from outside as Resource.Messages or Resource.Notifications. Notifications.Ok is its
    /// own constant beside Resources.Ok, UserInteractions.Ok and LocText.ok, so changing one leaves
    /// the others as they are.
    /// </summary>
    public static class Resource
    {
        public static class Messages
        {
            public const string NoSecretsHaveBeenFoundAtTheSpecifiedPath = "No connections have been found at the specified path.";
        }

        public static class Notifications
        {
            public const string Ok = "OK";
        }
    }

    public static class UserInteractions
    {
        public const string NoLauncherAvailableMessage = "No launcher is available for this secret.";
        public const string WhichLaunchMethod = "How do you want to launch this secret?";
        public const string WhichLauncher = "Which launcher do you want to use?";
        public const string Ok = "OK";
        public const string Cancel = "Cancel";
    }

    /// <summary>
    /// Title, message and three button captions of the prompt shown before an import replaces the
    /// current connections.
    /// </summary>
    public static class TextLocalizer
    {
        public const string ImportOverwriteExport_Title = "Import";
        public const string ImportOverwriteExport_Message = "Importing replaces the current connections. Do you want to export them first?";
        public const string ImportOverwriteExport_Btn_ExportConfirm_Caption = "Export first";
        public const string ImportOverwriteExport_Btn_ImportConfirm_Caption = "Import";
        public const string ImportOverwriteExport_Btn_ImportCancel_Caption = "Cancel";
    }

    public static class Token
    {
        public static class General
        {
            public const string Cancel = "Cancel";
        }

        public static class dialogs
        {
            public const string NoSecretsMessage = "There are no connections in this folder.";
            public const string OpenFolderConfirmationMessage = "Do you want to open all the connections in this folder?";
        }
    }

    public static class Language
    {
        public const string Information = "Information";
        public const string UserMessageGettingSecretNameListFailed = "The list of connection names could not be read.";
        public const string UserMessageGettingSecretNameListFailedTitle = "Error";

        /// <summary>
        /// The name is placed inside double quotes as given, so Web yields A shortcut to "Web" was
        /// copied to the clipboard. A null name leaves the quotes empty.
        /// </summary>
        public static string CopyAsShortcut(string name) => $"A shortcut to \"{name}\" was copied to the clipboard.";
    }

    /// <summary>
    /// The first three values equal their member names, while TunnelExistMessage is a shown
    /// sentence.
    /// </summary>
    public static class LanguageConstants
    {
        public const string SshTunnel = "SshTunnel";
        public const string SshTunnels = "SshTunnels";
        public const string PassPhraseCorrect = "PassPhraseCorrect";
        public const string TunnelExistMessage = "This tunnel already exists.";
    }

    /// <summary>
    /// Closing and locking each have two prompts: one for running external applications and one for
    /// open sessions.
    /// </summary>
    public static class MessageConstants
    {
        public const string CloseConfirmationMessage = "External applications are still running. Do you want to close the window?";
        public const string CloseAllSessionsConfirmationMessage = "Do you want to close all sessions?";
        public const string LockConfirmationMessage = "External applications are still running. Do you want to lock?";
        public const string LockAllSessionsConfirmationMessage = "Do you want to lock and close all sessions?";
    }

    public static class CommonLoc
    {
        public const string None = "None";
    }

    /// <summary>
    /// As in ValidationConstants, ValidationTextKeys, LocalizableMessageKeys, LocalizationKeys,
    /// Text, L and TranslationKeys, each value here equals its member name.
    /// </summary>
    public static class TextConstants
    {
        public const string NoCredentials = "NoCredentials";
        public const string UserName = "UserName";
        public const string SecretName = "SecretName";
    }

    public static class UIResources
    {
        public const string InvalidPromptValue = "The value entered is not valid.";
        public const string InvalidPromptValue_Detail = "Check the value and try again.";
        public const string LaunchSecretFailed = "The secret could not be launched.";
    }

    public static class ValidationConstants
    {
        public const string ValidationError_Lincese = "ValidationError_Lincese";
        public const string ValidationError_Version = "ValidationError_Version";
        public const string ValidationError_String = "ValidationError_String";
    }

    public static class ValidationTextKeys
    {
        public const string RequiredName = "RequiredName";
        public const string InvalidCharacters = "InvalidCharacters";
        public const string RequiredLength = "RequiredLength";
    }

    public static class LocalizableMessageKeys
    {
        public const string SessionInactivityDialogText = "SessionInactivityDialogText";
        public const string SessionTimeoutInSecondsText = "SessionTimeoutInSecondsText";
    }

    public static class TplResources
    {
        public const string UnhandledExceptionalMessageFormat = "Unhandled exception: {0}";
    }

    public static class FolderResource
    {
        public const string ConnectionFailed = "Connection to the folder failed";
    }

    public static class Globals
    {
        /// <summary>Text namespace of the Resources text file, as LocalizationFacade reads it.</summary>
        public const string NamespaceText = "Resources";
    }

    public static class L
    {
        public const string ProductName = "ProductName";
    }

    public static class TranslationKeys
    {
        public const string Error = "Error";
    }

    /// <summary>
    /// Texts of the encrypted-mode dialogs: turning the mode on, and leaving it, which resets the
    /// stored data and closes open sessions.
    /// </summary>
    public static class LocText
    {
        public const string ok = "OK";
        public const string PleaseConfirm = "Please confirm";
        public const string EnableEncryptedModeDialogTitle = "Encrypted mode";
        public const string EnableEncryptedModeDialogNoChangedBody = "Encrypted mode is enabled.";
        public const string EnableEncryptedModeDialogSessionChangedBody = "Encrypted mode is enabled; the open sessions will be closed.";
        public const string ExitApplicationFromEncryptedModeBackupFileFailed = "The backup file could not be written.";
        public const string ExitApplicationFromEncryptedModeResetTitle = "Leave encrypted mode";
        public const string ExitApplicationFromEncryptedModeResetBody = "Leaving encrypted mode resets the stored data. Do you want to continue?";
        public const string ExitApplicationFromEncryptedModeResetConfirmText = "Reset";
        public const string ExitApplicationFromEncryptedModeResetStayText = "Stay";
        public const string ExitApplicationFromEncryptedModeSessionResetTitle = "Sessions will close";
        public const string ExitApplicationFromEncryptedModeSessionResetBody = "The open sessions will be closed.";
    }

    public static class LocalizationKeys
    {
        public const string ReconnectingFromRepository = "ReconnectingFromRepository";
        public const string VALIDATION_HOST_NOTVALID = "VALIDATION_HOST_NOTVALID";
        public const string VALIDATION_HOST_PORTNOTVALID = "VALIDATION_HOST_PORTNOTVALID";
        public const string VALIDATION_PASSWORD_NOTEMPTY = "VALIDATION_PASSWORD_NOTEMPTY";
        public const string VALIDATION_PASSWORD_MINIMUM_LENGTH = "VALIDATION_PASSWORD_MINIMUM_LENGTH";
        public const string VALIDATION_PASSWORD_CONFIRMPASSWORD = "VALIDATION_PASSWORD_CONFIRMPASSWORD";
        public const string VALIDATION_PASSWORD_CONTAINS_LETTER = "VALIDATION_PASSWORD_CONTAINS_LETTER";
        public const string VALIDATION_PASSWORD_CONTAINS_NUMBER = "VALIDATION_PASSWORD_CONTAINS_NUMBER";
        public const string VALIDATION_PASSWORD_CONTAINS_SPECIAL_CHARACTER = "VALIDATION_PASSWORD_CONTAINS_SPECIAL_CHARACTER";
    }

    public static class Text
    {
        public const string CreateFailureMessage = "CreateFailureMessage";
        public const string ChangePasswordErrorFailureMessage = "ChangePasswordErrorFailureMessage";
        public const string UnableToRestoreDatabaseFailureMessage = "UnableToRestoreDatabaseFailureMessage";
    }

    /// <summary>
    /// GetErrorMessageText looks keys up under the name ErrorMessages, not R. The two constants are
    /// a key and a shown title.
    /// </summary>
    public static class R
    {
        public const string ImportRequestFailed = "ImportRequestFailed";
        public const string v2_7_growl_notification_window_title_warning = "Warning";

        public static string GetErrorMessageText(string key) => CoreText.Get("ErrorMessages", key);
    }

    /// <summary>
    /// One shared instance is reached through Current, and ReleaseName is a fixed text that is not
    /// read through localization.
    /// </summary>
    public sealed class Brand
    {
        public static Brand Current { get; } = new Brand();

        public string ReleaseName => "Connection Manager";
    }
}

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>Texts the protocol handler and application-mode dialogs read as Localization.X.</summary>
    public static class Localization
    {
        public const string Lang_Warning = "Warning";
        /// <summary>
        /// {0} receives the parameter the message names.
        /// </summary>
        public const string Lang_SuspiciousProtocolQueryParameterDetectedX = "The request contains a parameter that is not allowed ({0}). Do you want to continue?";
        /// <summary>
        /// {0} and {1} are filled in that order by the caller. Formatting with fewer than two
        /// arguments throws FormatException.
        /// </summary>
        public const string CannotRetrieveProtocolHandlerParameters = "Cannot retrieve the protocol handler parameters from {0}: {1}";

        /// <summary>
        /// Looks keys up under the type name Localization, separate from the Strings and Resources
        /// lookups.
        /// </summary>
        public static string Get(string key) => CoreText.Get(nameof(Localization), key);
    }
}
