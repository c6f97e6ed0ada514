/*
 * Edits a Secret Server repository by fetching it by id, opening an edit dialog, and, on a
 * positive result, unlocking the returned repository, applying its settings, republishing its
 * connection under a wait state and broadcasting a settings-changed message. A nested helper
 * deletes a repository, first unpublishing its connection when it is unlocked, and records
 * completion in a flag. Two user-driven exceptions end the edit quietly, while any other failure
 * is logged and shown to the user.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.Core.Dialogs;
using Zendedex.ConnectionManager.SecretServer.Messages;
using System;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        private sealed class RepositoryDeletion
        {
            internal ConfigurationManager Owner;

            internal string RepositoryId;

            /// <summary>
            /// Set only as the last step, so it stays false if unpublishing or deletion throws.
            /// </summary>
            internal bool Deleted;

            internal async System.Threading.Tasks.Task DeleteAsync()
            {
                var repository = (SecretServerRepository)(object)Owner.RepositoryManager.GetRepository(RepositoryId);
                // A locked repository skips unpublishing and goes straight to deletion.
                if (!((Zendedex.ConnectionManager.Common.Models.SecretRepository)repository).IsLocked)
                {
                    await Owner.ConnectionManager.UnpublishConnection(repository).ConfigureAwait(continueOnCapturedContext: false);
                }

                Owner.RepositoryManager.DeleteRepository((Zendedex.ConnectionManager.Common.Models.SecretRepository)repository);
                Owner.RaiseCanExecutedChanged();
                Deleted = true;
            }
        }

        internal async System.Threading.Tasks.Task EditSecretServerRepository(string repositoryId)
        {
            try
            {
                var repository = (SecretServerRepository)(object)RepositoryManager.GetRepository(repositoryId);
                var response = await MvxNavigation.Navigate<Zendedex.ConnectionManager.Core.Dialogs.ViewModels.EditSecretServerDialogViewModel, Zendedex.ConnectionManager.Core.Dialogs.Interactions.SecretServerDialogRequest, Zendedex.ConnectionManager.Core.Dialogs.Interactions.SecretServerConnectDialogResponse>(new Zendedex.ConnectionManager.Core.Dialogs.Interactions.SecretServerDialogRequest
                {
                    Repository = repository
                });
                // A null response, or a false or missing Result, means nothing is changed.
                if (response?.Result ?? false)
                {
                    ((Zendedex.ConnectionManager.Common.Models.SecretRepository)response.Repository).IsLocked = false;
                    // The variable is replaced with the update's return value, so publishing and
                    // the message use that instance rather than the one fetched before the dialog.
                    repository = await SecretServerManager.UpdateSecretServerConnectionAndApplySettings(response.Repository);
                    // Disposing at the end of the using block ends the wait state even if
                    // publishing throws.
                    using (await AppWaitState.CreateWaitState(_AppContext))
                    {
                        await ConnectionManager.PublishConnection(repository, response.Connection);
                        // Sent only after publishing completes, carrying the repository's id.
                        MessengerHub.Publish(new Zendedex.ConnectionManager.Core.Messages.RepositoryConnectionSettingsChangedMessage(this, ((Zendedex.ConnectionManager.Common.Models.SecretRepository)repository).Id));
                    }
                }
            }
            catch (Zendedex.ConnectionManager.SecretServer.Exceptions.ConnectionDeletedionConfirmedByUserException)
            {
            }
            catch (Zendedex.ConnectionManager.SecretServer.Exceptions.ConnectionCanceledByUserException)
            {
            }
            catch (Exception exception)
            {
                // The whole exception, not only its message, goes to the log.
                Log.Error(string.Format(StringResources.Get(21292), exception));
                await DialogManager.ShowErrorMessageToUser(exception.Message);
            }
        }
    }
}
