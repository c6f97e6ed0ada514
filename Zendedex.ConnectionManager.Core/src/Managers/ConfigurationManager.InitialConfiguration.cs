/*
 * Loads the stored configuration at startup and runs the Secret Server repository dialogs.
 * SetInitialConfiguration checks for a new repository file and loads local storage from the app
 * data folder. Depending on the detected format, it then either switches to Local mode or calls
 * LoadLocalStorage. OpenSecretServerDialogs first requires an unlocked configuration when the app
 * is in locked mode. It then makes sure a Secret Server repository exists and keeps showing the
 * list dialog until the dialog asks for neither create nor edit.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.Common.Constants;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.LocalStorage.Models;
using Task = System.Threading.Tasks.Task;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        public async Task OpenSecretServerDialogs()
        {
            // In locked mode the user has to unlock first, and if the configuration is still
            // locked afterwards no dialog is shown.
            if (_appService.IsAppInLockedMode)
            {
                await UnlockConfiguration();

                if (!IsConfigurationUnlocked)
                {
                    return;
                }
            }

            var secretServerRepositories = _repositoryManager.GetRepositories(SecretRepositoryType.SecretServer);
            var canOpenSecretServerDailog = secretServerRepositories.Any();

            // The && short-circuits, so the create dialog opens only when no Secret Server
            // repository exists, and a false result from it means the list dialog never opens.
            if (!canOpenSecretServerDailog && !await AddSecretServerRepository())
            {
                return;
            }

            // After each create or edit the list dialog opens again, and the loop ends only
            // through the return in the else branch.
            while (true)
            {
                var secretServerConfigResponse = await _navigationService.Navigate<ConfigurationSecretServersDialogViewModel, DummyRequest, ConfigurationSecretServerResponse>(new DummyRequest());

                // A null response compares as not true and falls through to the return. Create is
                // tested before edit, so if both flags are set, create wins.
                if (secretServerConfigResponse?.OpenCreateSecretServerDialog == true)
                {
                    var createConfigResult = await AddSecretServerRepository();
                }
                else if (secretServerConfigResponse?.OpenEditSecretServerDialog == true)
                {
                    await EditSecretServerRepository(secretServerConfigResponse.RepositoryId);
                }
                else
                {
                    return;
                }
            }
        }

        public async Task OpenConfiguration(bool powerMode)
        {
            // The wait state is disposed when the using block exits, which is only after
            // LockConfiguration has completed.
            using (var wait = await AppWaitState.CreateWaitState(_openingConfigMessage).ConfigureAwait(false))
            {
                await LockConfiguration(true);
            }
        }


        public async Task SetInitialConfiguration(bool isStartup)
        {
            // The repository from this check is applied by SetRepositoryConfiguration only after
            // storage has loaded and the configuration is unlocked.
            var wasNewConfigFileCreated = _repositoryFileManager.CheckNewRepositoryFile(out var repository);

            var configFileType = await _localstorageManager.Load(_appService.AppDataFolder).ConfigureAwait(false);
            var configLoadStatus = configFileType;

            // CanLoadLocalStorage sets Local mode only if storage actually loaded, while Excel
            // storage and every other format go through LoadLocalStorage(isStartup).
            switch (configLoadStatus)
            {
                case DataFormatType.CanLoadLocalStorage:
                    if (_localstorageManager.IsLocalStorageLoaded)
                    {
                        _appService.ApplicationMode = ApplicationMode.Local;
                    }
                    break;
                case DataFormatType.CanLoadExcelStorage:
                    await LoadLocalStorage(isStartup).ConfigureAwait(false);
                    break;
                default:
                    await LoadLocalStorage(isStartup).ConfigureAwait(false);
                    break;
            }

            if (IsConfigurationUnlocked)
            {
                // User settings are applied before the repository configuration and before
                // LocalStorageLoadedMessage is published.
                SetUserSettings();

                if (wasNewConfigFileCreated)
                {
                    SetRepositoryConfiguration(repository);
                }
                Messenger.Publish(new LocalStorageLoadedMessage(this));
            }
            else if (!_appService.IsAppInLockedMode)
            {
                Messenger.Publish(new AppExitInSilentModeMessage(this));
            }

        }
    }
}
