/*
 * Launches connections for the explorer's current selection. A selected folder or a
 * multi-selection goes through a bulk path that collects the child secrets and confirms before
 * opening several sessions, while a single item is connected directly. Folder secrets can also be
 * opened as one SSH group. Attachment download unlocks the sender's secret while an app wait state
 * is held.
 */
using System;
using System.Linq;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Services;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Models;
using AppSettings = Zendedex.ConnectionManager.Core.Configuration.AppSettings;


namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {

        private async void LaunchConnectionToClickedItemAsync()
        {
            // A folder or a non-empty multi-selection takes the bulk path; anything else is
            // treated as a single secret.
            if (selectedItem is FolderViewModel || !selectedItems.IsNullOrEmpty())
            {

                // Get all secrets from the list.
                var secrets = await FetchChildSecrets(f => !f.IsFolder);

                // Prompt the user to ensure they really want to bulk connect.
                if (secrets.Count == 1
                    || secrets.Count > 1 && (bool)await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest(Strings.ConfirmConnectBulk, secrets.Count.ToString()))
                             .ConfigureAwait(false))
                {
                    // Connect to all the retrieved secrets.
                    await _sessionManager.BulkOpenSessions(secrets).ConfigureAwait(false);
                }
            }
            else
            {
                await Connect(selectedItem as SecretViewModel).ConfigureAwait(false);
            }
        }


        private async void LaunchOpenSshSessionForFolderAsync()
        {
            // The group is named after the selected folder, or gets a null name if the selection
            // is not a folder.
            var secrets = await FetchChildSecrets(f => !f.IsFolder);
            if (secrets.Count > 0)
            {
                await _sshGroupManager.OpenSshGroup(secrets, (selectedItem as FolderViewModel)?.SecretFolder.Name)
                        .ConfigureAwait(false);
            }
        }

        private async void DownloadSelectedAttachmentsAsync(object sender, EventArgs eventArgs)
        {

            // The wait state is disposed after the unlock succeeds and also in the catch block, so
            // it is released on both paths.
            var appWaitState = await AppWaitState.CreateWaitState(appWaitStateManager);

            // Exceptions from the casts of sender or from the unlock are caught and not rethrown.
            try
            {

                DownloadTransfer = await secretManager.UnlockSecret(
                    ((SecretServerSecretViewModel) sender).Secret as SecretServerSecret,
                    ((SecretServerSecretViewModel) sender).SecretData)
                    .ConfigureAwait(false);

                appWaitState.Dispose();

            }
            catch (Exception ex)
            {
                appWaitState.Dispose();
            }
        }
    }
}
