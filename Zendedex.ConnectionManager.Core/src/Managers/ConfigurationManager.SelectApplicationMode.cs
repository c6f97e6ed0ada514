using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        /// <summary>
        /// Selecting the mode of application from the <see cref="SelectApplicationModeDialogViewModel"/>
        /// unless the local vault is disabled.
        /// This function will handle the choice and continues the app.
        /// </summary>
        /// <param name="deleting">whether need to delete file</param>
        /// <returns></returns>
        public async Task SelectApplicationMode(bool deleting)
        {
            var applicationMode = ApplicationMode.StandAlone;

            // When the local vault is disabled, no dialog is shown and the mode stays StandAlone
            // with the current AppDataFolder.
            if (!_localVaultFileService.CheckDisableLocalVaultFile())
            {
                var result =
                    await _navigationService
                        .Navigate<SelectApplicationModeDialogViewModel, bool, SelectApplicationModeResponse>(true);

                // A cancelled dialog leaves the folder and mode untouched and creates nothing.
                if (!result.Result)
                    return;

                _applicationSettings.AppDataFolder = result.DataFolder;
                applicationMode = result.ApplicationMode;
            }

            // Creates the folder before either branch writes storage into it; an existing folder
            // is not an error.
            Directory.CreateDirectory(_applicationSettings.AppDataFolder);

            switch (applicationMode)
            {
                case ApplicationMode.StandAlone:
                    await _localStorageService.CreateUnencrypted(_applicationSettings.AppDataFolder).ConfigureAwait(false);
                    _applicationSettings.ApplicationMode = ApplicationMode.StandAlone;

                    // The delay task is not awaited, so this method returns before the application
                    // is enabled; EnableApplication runs about one second later on a continuation.
                    Task.Delay(1000)
                        .ContinueWith(t => _applicationManager.EnableApplication());
                break;
                case ApplicationMode.Unlocked:
                    await LoginLocalStorage(deleting);
                break;
            }
        }

        /// <summary>
        /// Ask user for login credentials and create local storage if needed.
        /// Then depending on the operation result continuing the work process and change the <see cref="ApplicationMode"/>.
        /// </summary>
        /// <param name="deleting">if local vault needed to delete</param>
        /// <returns></returns>
        private async Task LoginLocalStorage(bool deleting)
        {
            var request = new LoginLocalStorageDialogRequest() {FileName = _applicationSettings.AppDataFolder};

            var result = 
                await _navigationService.Navigate<LoginLocalStorageDialogViewModel, LoginLocalStorageDialogRequest, LoginLocalStorageDialogResponse>(request);

            if (!result.Result)
            {
                // A failed login either switches to creating a new vault or leaves the app
                // locked (the views are told), to be unlocked later from the menu.
                if (result.NeedCreateLocalStorage)
                   await CreateLocalStorage(deleting);
                else
                {
                    _applicationSettings.ApplicationMode = ApplicationMode.Lock;
                    _messenger.Publish(new SigninCanceledMessage(this));
                }

                return;
            }

            _applicationSettings.ApplicationMode = ApplicationMode.Unlocked;

            // Only local-format data triggers the Secret Server connection update after unlocking.
            if (_localStorageService.DataFormatType == DataFormatType.Local)
            {
                await UpdateSecretServerConnectionAndApplySettings(false);
            }
        }

        /// <summary>
        /// Add Secret Server repository, publish its connection and notify about the created repository.
        /// </summary>
        /// <returns>true if the repository was added</returns>
        public async Task<bool> AddSecretServerRepository()
        {
            var added = false;

            try
            {
                var response =
                    await _navigationService
                        .Navigate<CreateSecretServerDialogViewModel, DummyRequest, SecretServerConnectDialogResponse>(new DummyRequest());

                // A null response is treated the same as a cancelled one.
                if (response?.Result ?? false)
                {
                    // The new repository is marked unlocked before it is saved and its connection
                    // published.
                    response.Repository.IsLocked = false;

                    var repository = await SecretServerManager.UpdateSecretServerConnectionAndApplySettings(response.Repository);
                    await _connectionManager.PublishConnection(repository, response.Connection);

                    // The created-repository message is published while a wait state is held;
                    // disposing it ends the wait state.
                    using (await AppWaitState.CreateWaitState(_applicationManager))
                    {
                        _messenger.Publish(new RepositoryCreatedMessage(this, repository.Id));
                    }

                    added = true;
                }
            }
            catch (ConnectionCanceledByUserException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is logged and shown to the user, and false is returned instead
                // of rethrowing.
                _log.Error(string.Format("{0}", ex));
                await _errorHandler.ShowErrorMessageToUser(ex.Message);
            }

            return added;
        }
    }
}
