/*
 * Handles sidebar actions for the repositories view. A master menu selection either connects to
 * and selects a mapped repository or falls back to plain sidebar node handling. Two folder
 * commands load the secrets of the selected folder and open them as one SSH session group named
 * after the folder. FolderListBy wraps its work in an app wait state and asks for confirmation
 * when more than one secret would open; OpenFolder skips both. Both show the same no-secrets
 * notification when the folder yields no secrets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using System.Transactions;
using Autofac;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        #region HandleMasterMenuItemSelectedMessageAsync

        /// <summary>
        /// Handle master menu item selected message async.
        /// </summary>
        /// <param name="message">Message.</param>
        private async void HandleMasterMenuItemSelectedMessageAsync(MasterMenuItemSelectedMessage message)
        {
            // A null RepositoryId means the selection is not a repository; otherwise the id is
            // looked up in _repositoryMap.
            var repository = message.RepositoryId == null ? null : _repositoryMap[message.RepositoryId];

            if (repository != null)
            {
                // AutoConnectRepository is called, not awaited, before SelectItem is awaited.
                AutoConnectRepository(repository);

                //no folder data is loaded yet for this repository
                await SelectItem(repository, false);
            }
            else
            {
                // Selections with a null RepositoryId are passed on as a sidebar node interaction.
                OnSelectSidebarNodeInteractionResult(message.SidebarNodeModel);
            }
        }

        #endregion
        #region OnPasswordChangeActionMessage

        #endregion

        #region OnListActionMessage

        /// <summary>
        /// Folders the list by.
        /// </summary>
        private async void FolderListBy()
        {
            // The wait state is disposed at the end of the using block, so it spans the secret
            // loading, any dialog and the open call.
            using (await AppWaitState.CreateWaitState(_messenger))
            {
                var secrets = new List<Secret>();

                // An entity that is not a SecretFolder leaves the list empty, which leads to the
                // no-secrets notification below.
                if (_selectedFolder.Entity is SecretFolder secretFolder)
                    secrets.AddRange(await ContentManager.GetSecretsInFolder(secretFolder));

                if (secrets.Count == 0)
                {
                    //open notification saying there are no secrets
                    await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                        new NotificationRequest(Token.dialogs.NoSecretsMessage, null, confirmButtonName: Token.General.Cancel)).ConfigureAwait(false);
                }
                else
                {
                    var openSecrets = true;
                    // A single secret opens without a prompt; with 3 secrets, the string "3" is
                    // passed to the confirmation dialog.
                    if (secrets.Count > 1)
                    {
                        //prompt saying are you sure you want to open x number of sessions
                        var userConfirmed = (bool)await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                            new ConfirmationRequest(Token.dialogs.OpenFolderConfirmationMessage, secrets.Count.ToString())).ConfigureAwait(false);

                        //when the user hits cancel
                        openSecrets = (bool)userConfirmed;
                    }

                    if (openSecrets)
                    {
                        // Opening the group and writing the log entry are each started on the
                        // thread pool; WhenAny resumes as soon as either Task.Run task completes.
                        await Task.WhenAny(
                            Task.Run(() => _secretGroupManager.OpenSshGroup(secrets, _selectedFolder.Entity.Name).ConfigureAwait(false)),
                            Task.Run(() => _log.Info($"User opened a folder for {secrets.Count} secret(s)"))
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Opens the sessions of all secrets in the selected folder.
        /// </summary>
        private async void OpenFolder()
        {
            // Unlike FolderListBy, a non-SecretFolder entity ends the method here without any
            // notification.
            if (!(_selectedFolder.Entity is SecretFolder secretFolder))
                return;

            var secrets = await ContentManager.GetSecretsInFolder(secretFolder).ConfigureAwait(false);

            if (secrets.Count == 0)
            {
                //open notification saying there are no secrets
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new NotificationRequest(Token.dialogs.NoSecretsMessage, null, confirmButtonName: Token.General.Cancel)).ConfigureAwait(false);
            }
            else
            {
                // No confirmation is asked here, however many secrets the folder holds.
                await _secretGroupManager.OpenSshGroup(secrets, secretFolder.Name);
            }
        }

        #endregion
    }
}
