/*
 * Deletes a Secret Server repository and reacts to its disconnection, with the steps coordinated
 * through messenger messages. A deletion first announces the repository as locked and runs the
 * storage work on a pool thread. Only if that work reports success does it announce the repository
 * as deleted, while an application wait state is held. A disconnection marks the stored repository
 * locked and announces that under a wait state, and a user's deletion confirmation starts the same
 * deletion path. Errors in the storage work are logged and shown to the user in a dialog rather
 * than rethrown.
 */
using MvvmCross.Plugin.Messenger;
using MvvmCross.Logging;
using System;
using Zendedex.ConnectionManager.Common.Managers;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.SecretServer.Messages;
using System.Linq;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        public async Task DeleteSecretServer(string repositoryId)
        {
            // Stays false if the deletion throws, so the deleted message goes out only after
            // DeleteAsync finishes and sets Deleted.
            var deleted = false;
            try
            {
                _mvxMessenger.Publish(new RepositoryLockedMessage(this, repositoryId));

                // Storage and cache work runs off the calling thread; ConfigureAwait(false) means
                // the code after it may resume on a pool thread.
                // The deletion unpublishes the server's connection and removes it from storage.
                var deletion = new RepositoryDeletion { Owner = this, RepositoryId = repositoryId };
                await Task.Run(deletion.DeleteAsync).ConfigureAwait(false);
                deleted = deletion.Deleted;
            }
            catch (Exception ex)
            {
                _logger.Error($"failed to delete repository by id: {ex}");
                await _dialogExceptionHandler.ShowErrorMessageToUser(ex.Message);
            }

            if (deleted)
            {
                //Without the wait, we may have unexpected concurrency issues that we don't want
                using (var waitState = await AppWaitState.CreateWaitState(WaitStateFactory).ConfigureAwait(false))
                {
                    _mvxMessenger.Publish(new RepositoryDeletedMessage(this, repositoryId));
                }
            }
        }

        private async void OnRepositoryDisconnected(SecretServer.Messages.RepositoryDisconnectedMessage message)
        {
            try
            {
                var repo = _userStorageManager.GetRepository(message.RepositoryId);
                // The lock flag is saved to storage before the locked message is published, so
                // listeners that read storage see the repository as locked.
                repo.IsLocked = true;
                _userStorageManager.UpdateRepository(repo);

                using (var waitState = await AppWaitState.CreateWaitState(WaitStateFactory))
                {
                    _mvxMessenger.Publish(new RepositoryLockedMessage(this, message.RepositoryId));
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"failed to delete repository by id: {ex}");
                await _dialogExceptionHandler.ShowErrorMessageToUser(ex.Message);
            }
        }

        /// <summary>
        /// Messenger handler that passes the confirmed repository id to DeleteSecretServer.
        /// </summary>
        private async void OnConnectionDeleteConfirmed(ConnectionDeletionConfirmedByUserMessage confirmation)
        {
            await DeleteSecretServer(confirmation.RepositoryId);
        }
    }
}
