/*
 * Handles Secret Server connection steps that need the user, showing dialogs through the
 * navigation service and turning a missing or negative answer into exceptions.
 * ProcessNetworkFailure and CreateConnectionWithCustomerAssistance each open one dialog and throw
 * ConnectionCanceledByUserException when the user backs out.
 * UpdateSecretServerConnectionAndApplySettings applies a repository's settings, may ask for
 * confirmation, and persists the repository through local storage. It also keeps the app-wide flag
 * for saving local secret credentials in step with the stored repositories, and publishes
 * messenger messages when a connection is to be deleted or local credentials were cleared.
 */
#region

using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

#endregion

namespace Zendedex.ConnectionManager.Core.Managers
{
    public class SecretServerConnectAssistance : ISecretServerConnectAssistance
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ILocalStorage _localStorage;
        private readonly IAppSettings _appSettings;
        private readonly IMvxMessenger _messenger;
        private readonly ILocalization _localization;

        public SecretServerConnectAssistance(
            IMvxNavigationService navigationService,
            ILocalStorage localStorage,
            IAppSettings appSettings,
            IMvxMessenger messenger,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            ILocalization localization
            )
        {
            _navigationService = navigationService;
            _localStorage = localStorage;
            _appSettings = appSettings;
            _messenger = messenger;
            this.secretRepositoriesProvider = secretRepositoriesProvider;
            _localization = localization;
        }
        public ISecretRepositoriesProvider secretRepositoriesProvider { get; }

        public async Task<bool> ProcessNetworkFailure(ISecretServerConnection connection, SecretServerRepository repository)
        {
            var request = new ReconnectingSecretServerDialogRequest
            {
                Repository = repository,
                SecretServerConnection = connection
            };

            var response = await _navigationService.Navigate<ReconnectingSecretServerDialogViewModel, ReconnectingSecretServerDialogRequest, ReconnectingSecretServerDialogResponse>(request);

            // A null response counts as a cancellation, the same as a false Result.
            if (!(response?.Result ?? false))
            {
                throw new ConnectionCanceledByUserException(repository.Name);
            }

            // True tells the caller to keep using the existing connection, and false tells it to
            // create a new one.
            return !response.NeedToCreateNewConnection;
        }

        public async Task<ISecretServerConnection> CreateConnectionWithCustomerAssistance(SecretServerRepository repository)
        {
            var request = new SecretServerDialogRequest()
            {
                Repository = repository
            };

            var response = await _navigationService.Navigate<ConnectSecretServerDialogViewModel, SecretServerDialogRequest, SecretServerConnectDialogResponse>(request);

            // A closed dialog with no response is treated like an explicit cancel.
            if (response == null || response.Result == false)
            {
                throw new ConnectionCanceledByUserException(repository.Name);
            }

            return response.Connection;
        }

        public async Task<SecretServerRepository> UpdateSecretServerConnectionAndApplySettings(SecretServerRepository repository)
        {
            // When the settings forbid saving credentials, they are blanked before the repository
            // reaches local storage, so they are never persisted.
            if (!repository.ConnectionManagerSettings.AllowSavingSecretServerCredentials)
            {
                repository.UserName = null;
                repository.Password = null;
                repository.StoreCredentialsInLocalStorage = false;
            }

            // This branch runs only when this repository disallows local connections while the app
            // still allows saving local credentials. Accepting the repository therefore forces
            // that app-wide permission off.
            if (!repository.ConnectionManagerSettings.AllowLocalConnections &&
                _appSettings.IsSavingCredentialsForLocalSecretsAllowed)
            {
                var response = await _navigationService
                    .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest(_localization["SavingSecretsConfirmationMessage"]));

                if (!response)
                {
                    // A repository without an Id has not been stored yet, so declining simply
                    // abandons it. A stored one instead offers deletion.
                    if (repository.Id == null)
                    {
                        throw new ConnectionCanceledByUserException(repository.Name);
                    }

                    var result = await _navigationService
                        .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest(_localization["DeleteLocalRepositoryWarning"]));
                    // Confirming deletion publishes the message and throws, so nothing below runs.
                    // If deletion is also declined, execution falls through and the restrictive
                    // settings are applied anyway.
                    if (result)
                    {
                        _messenger.Publish(new ConnectionDeletionConfirmedByUserMessage(this, repository.Id));
                        throw new ConnectionDeletedionConfirmedByUserException(repository.Name);
                    }
                }

                // All locally stored secret credentials are cleared and the flag is turned off, so
                // storage matches a repository that disallows local connections.
                _localStorage.ClearAllSecretsCredentials();

                _appSettings.IsSavingCredentialsForLocalSecretsAllowed = false;

                var repo = UpdateOrAddRepository(repository);
                _messenger.Publish(new ClearLocalCredentialsMessage(this));

                return repo;
            }

            repository = UpdateOrAddRepository(repository);

            // The flag is true only if every stored Secret Server repository allows local
            // connections. With no such repositories, All returns true.
            _appSettings.IsSavingCredentialsForLocalSecretsAllowed = secretRepositoriesProvider.GetRepositories(SecretRepositoryType.SecretServer).OfType<SecretServerRepository>().All(x => x.ConnectionManagerSettings.AllowLocalConnections);

            return repository;
        }

        /// <summary>
        /// Adds the repository when it has no Id and updates it otherwise. The storage result is
        /// cast with as, so a non-Secret Server result becomes null.
        /// </summary>
        private SecretServerRepository UpdateOrAddRepository(SecretServerRepository repository)
        {
            SecretServerRepository result = null;

            if (repository.Id == null)
            {
                result = _localStorage.AddRepository(repository) as SecretServerRepository;
            }
            else
            {
                result = _localStorage.UpdateRepository(repository) as SecretServerRepository;
            }
            // Saving after either branch commits the add or update to local storage.
            _localStorage.Save();

            return result;
        }
    }
}
