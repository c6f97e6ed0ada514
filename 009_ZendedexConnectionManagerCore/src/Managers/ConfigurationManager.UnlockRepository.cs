using A;
using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : Zendedex.ConnectionManager.Core.Managers.IConfigurationManager
    {
        public async Task UpdateGlobalSettings()
        {
            // Settings need unlocking only when they are not yet loaded and the app runs in locked
            // mode; otherwise the dialog opens at once.
            if (!this.c97467407f4b43ba0834c2fb54cc7b637.AreSettingsLoaded && this.c5cdb7fa0f6b8d3229f6ff59fa5722eb0.IsAppInLockedMode)
            {
                await UnlockConfiguration();

                // A failed or declined unlock ends here without opening the dialog.
                if (!IsConfigurationUnlocked)
                {
                    return;
                }
            }

            UserSettings userSettings = null;
            // The wait state is disposed as soon as the settings are read, so it is not held while
            // the dialog is open.
            using (await AppWaitState.CreateWaitState(this.c7f30fd9d77b61e0dd1fdd925e3e2c459))
            {
                userSettings = this.cd13271796998e2303b71be614b99d63d.UserSettings;
            }

            var sessionsSettingsRequest = new GlobalUserSettingsDialogRequest
            {
                UserSettings = userSettings
            };
            await this.c91e7f6ca24cad2802fc679812b1387dc.Navigate<GlobalSessionsSettingsDialogViewModel, GlobalUserSettingsDialogRequest, DialogResultResponse>(sessionsSettingsRequest);
        }

        public async Task UnlockRepository(string repositoryId)
        {
            bool unlocked = false;
            SecretServerRepository repository = null;

            try
            {
                // The lookup, flag update, start message and connection all run on a pool thread;
                // the awaiting caller resumes after the lambda finishes or throws.
                await Task.Run(async () =>
                {
                    repository = this.c27062a40e871cdab7625cc3f257e89d2.GetRepository(repositoryId) as SecretServerRepository;
                    // IsUnlocking is stored before the connection attempt, so the finally block
                    // must clear it on every path that does not unlock.
                    repository.IsUnlocking = true;
                    this.c27062a40e871cdab7625cc3f257e89d2.UpdateRepository(repository);

                    var unlockingRepositoryMessage = new RepositoryUnlockingStartedMessage(this, repositoryId);
                    this.cf7665ecab0560a3022c5bb5d76f39807.Publish(unlockingRepositoryMessage);

                    // Unlocking is done by opening the shared connection; any exception it throws
                    // leaves unlocked false.
                    await this.c25eb0b36476d6a056ca5206a93584f22.GetSharedConnection(repository, false, false);
                    unlocked = true;
                });
            }
            catch (ConnectionCanceledByUserException)
            {
            }
            catch (ConnectionDeletedionConfirmedByUserException)
            {
            }
            catch (Exception ex)
            {
                MvxLogExtensions.Error(this.c183d22a8c6c2519ddb4f1c55898bcafb, string.Format(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(19924), (object)ex));
                await ce087cbadeab0dea6d5b6ae6755ef2c1b.ShowErrorMessageToUser(ex.Message);
            }
            finally
            {
                // Exactly one closing message is published: unlocked on success, cancelled for
                // user cancellation, deletion confirmation or any other error.
                if (unlocked)
                {
                    var unlockedMessage = new RepositoryUnlockedMessage(this, repositoryId);
                    this.cf7665ecab0560a3022c5bb5d76f39807.Publish(unlockedMessage);
                }
                else
                {
                    // repository stays null if the lookup itself failed, so there is no flag to
                    // reset.
                    if (repository != null)
                    {
                        repository.IsUnlocking = false;
                        this.c27062a40e871cdab7625cc3f257e89d2.UpdateRepository(repository);
                    }

                    var unlockingCanceledMessage = new RepositoryUnlockingCanceledMessage(this, repositoryId);
                    this.cf7665ecab0560a3022c5bb5d76f39807.Publish(unlockingCanceledMessage);
                }
            }
        }
    }
}
