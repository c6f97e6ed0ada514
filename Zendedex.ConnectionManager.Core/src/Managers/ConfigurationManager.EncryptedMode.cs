using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Entering and leaving encrypted mode (the menu's commands), moved here from the left-out
    /// piece StorageRetrieval, whose own constructor and services stay out: its names are pointed at this
    /// class's fields in ConfigurationManager.Fields.cs.
    /// </summary>
    internal partial class ConfigurationManager
    {
        /// <summary>
        /// Runs the enable flow: optional confirmation, storage creation, then the mode change and
        /// a notice. Any declined step stops it with no change.
        /// </summary>
        public async Task TransitionApplicationToEncryptedMode(bool isConfirmed, bool storageExists)
        {
            // Because of the short-circuit, the enable dialog is only shown when the caller has
            // not already confirmed.
            var credentialStorageConfigured = isConfirmed
                || await NavigationService.Navigate<EnableEncryptedModeDialogViewModel, DummyRequest, bool>(null).ConfigureAwait(false);

            if(credentialStorageConfigured)
            {
                // storageExists is handed to the create dialog, which returns whether storage now
                // exists.
                var storageCreated = await NavigationService.Navigate<CreateStorageDialogViewModel, bool, bool>(storageExists).ConfigureAwait(false);
                
                if(storageCreated)
                {
                    // The mode becomes the unlocked encrypted storage's only after storage creation
                    // succeeded. A declined or failed creation leaves it as it was.
                    ApplicationConfigurationService.ApplicationMode = ApplicationMode.Unlocked;

                    // The message body depends on isConfirmed, so callers that pre-confirm get the
                    // session-changed text.
                    await NavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(LocText.EnableEncryptedModeDialogTitle, null,
                        isConfirmed ? LocText.EnableEncryptedModeDialogSessionChangedBody : LocText.EnableEncryptedModeDialogNoChangedBody,
                        null, LocText.ok, null, null)).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs the exit flow: confirmation, an optional backup export, a reset confirmation, then
        /// the switch to StandAlone. Declining at any step leaves the app encrypted.
        /// </summary>
        public async Task ExitApplicationFromEncryptedMode(bool isRequestedByUser = false)
        {
            // isRequestedByUser is passed so the dialog can tell a user request apart from a
            // forced exit.
            var confirmed = await NavigationService.Navigate<DisableEncryptedModeDialogViewModel, DisableEncryptedModeRequest, bool>(new DisableEncryptedModeRequest
            {
                IsRequestedByUser = isRequestedByUser
            });
            
            if (confirmed)
            {
                var backupLocalConnectionsResponse = await NavigationService.Navigate<BackupLocalConnectionsDialogViewModel, DummyRequest, BackupLocalConnectionsResponse>(new DummyRequest());

                // A false Result cancels the exit, and nothing is exported or reset.
                if (backupLocalConnectionsResponse.Result)
                {
                    // Choosing to continue without a backup skips the export and goes straight to
                    // the reset confirmation.
                    if (!backupLocalConnectionsResponse.ContinueWithoutBackup)
                    {
                        try
                        {
                            // The wait state is disposed when the export finishes or throws,
                            // before the catch shows the error.
                            using (var wait = await AppWaitState.CreateWaitState(ExportToCsvText))
                            {
                                var backupFile = backupLocalConnectionsResponse.BackupFile;
                                var transferOptions = new ExportOptions
                                {
                                    ExportPassword = backupLocalConnectionsResponse.IsExportPassword
                                };
                                // Whether the export includes passwords follows the user's choice
                                // in the backup dialog.
                                await LocalStorageService.Export(backupFile, options: transferOptions);
                            }
                        }
                        catch (Exception error)
                        {
                            await GlobalAlertService.ShowErrorMessageToUser(error.Message);
                            Log.Error(string.Format(LocText.ExitApplicationFromEncryptedModeBackupFileFailed, error));
                            // A failed backup ends the whole exit flow, so storage is never reset
                            // without the backup the user asked for.
                            return;
                        }
                    }

                    var resetResponse = await NavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(LocText.ExitApplicationFromEncryptedModeResetTitle,
                     null, LocText.ExitApplicationFromEncryptedModeResetBody, LocText.PleaseConfirm, LocText.ExitApplicationFromEncryptedModeResetConfirmText, LocText.ExitApplicationFromEncryptedModeResetStayText, null));
                    
                    // The cast of the dialog response decides the reset; when it is false, storage
                    // and application mode are left unchanged.
                    if ((bool)resetResponse)
                    {
                        // Storage is switched before the mode is changed, so if
                        // SwitchToUnencrypted throws, ApplicationMode stays Unlocked.
                        await SecurityService.SwitchToUnencrypted().ConfigureAwait(false);
                        ApplicationConfigurationService.ApplicationMode = ApplicationMode.StandAlone;

                        await NavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(LocText.ExitApplicationFromEncryptedModeSessionResetTitle, null, LocText.ExitApplicationFromEncryptedModeSessionResetBody,
                         null, LocText.ok, null, null));               
                    }
                }
            }
        }
    }
}
