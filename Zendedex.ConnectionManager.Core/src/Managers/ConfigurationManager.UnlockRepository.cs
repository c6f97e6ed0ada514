/*
 * Opens the global user settings dialog, and unlocks a secret server repository by opening its
 * shared connection. Before the dialog opens, the configuration is unlocked when settings are not
 * loaded yet and the app is in locked mode, and the dialog is skipped if that unlock does not
 * succeed. The repository unlock sets the repository's unlocking flag and publishes a started
 * message. It then ends by publishing either an unlocked or a canceled message, so subscribers
 * always get a closing message for each started one.
 */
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
    internal partial class ConfigurationManager : IConfigurationManager
    {
        public async Task UpdateGlobalSettings()
        {
            if (!_localStorage.AreSettingsLoaded && _appSettings.IsAppInLockedMode)
            {
                await UnlockConfiguration();

                if (!IsConfigurationUnlocked)
                {
                    return;
                }
            }

            UserSettings userSettings = null;
            // The settings are read inside a wait state that ends when the using block is
            // disposed, before the dialog is opened.
            using (await AppWaitState.CreateWaitState(_appWaitStateManager))
            {
                userSettings = _userSettingsProvider.UserSettings;
            }

            var sessionsSettingsRequest = new GlobalUserSettingsDialogRequest
            {
                UserSettings = userSettings
            };
            await _navigationService.Navigate<GlobalSessionsSettingsDialogViewModel, GlobalUserSettingsDialogRequest, DialogResultResponse>(sessionsSettingsRequest);
        }

        public async Task UnlockRepository(string repositoryId)
        {
            bool unlocked = false;
            SecretServerRepository repository = null;

            try
            {
                // Runs on the thread pool; repository and unlocked are captured locals, so the
                // finally block sees how far the work got.
                await Task.Run(async () =>
                {
                    // If the lookup result is not a SecretServerRepository, the cast gives null
                    // and the next line throws into the general catch.
                    repository = _repository.GetRepository(repositoryId) as SecretServerRepository;
                    repository.IsUnlocking = true;
                    _repository.UpdateRepository(repository);

                    var unlockingRepositoryMessage = new RepositoryUnlockingStartedMessage(this, repositoryId);
                    _mvxMessenger.Publish(unlockingRepositoryMessage);

                    await _secretServerConnectionManager.GetSharedConnection(repository, false, false);
                    // Set only after GetSharedConnection completes without throwing; any exception
                    // leaves it false.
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
                MvxLogExtensions.Error(_logger, string.Format(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(19924), (object)ex));
                await _errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
            finally
            {
                // Canceled-by-user and deletion-confirmed exceptions reach here with no log or
                // error message, and then take the canceled branch.
                if (unlocked)
                {
                    var unlockedMessage = new RepositoryUnlockedMessage(this, repositoryId);
                    _mvxMessenger.Publish(unlockedMessage);
                }
                else
                {
                    // repository is null when the lookup or cast failed, so there is no unlocking
                    // flag to reset.
                    if (repository != null)
                    {
                        repository.IsUnlocking = false;
                        _repository.UpdateRepository(repository);
                    }

                    var unlockingCanceledMessage = new RepositoryUnlockingCanceledMessage(this, repositoryId);
                    _mvxMessenger.Publish(unlockingCanceledMessage);
                }
            }
        }
    }
}
