/*
 * Starts a session for a secret by first checking that configuration is ready, then loading a
 * StartSessionViewModel and navigating to it with the secret, launch option and any bulk-open
 * group. After navigation it either ends an open secret session (for RemoteAccessKit secrets) or
 * opens a new one. A not-found error from local storage or Secret Server shows a notification and
 * becomes an OperationCanceledException. Any failure closes the loaded view model before the
 * exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Manages the running of user sessions.
    /// </summary>
    public partial class SessionManager : ISessionManager
    {
        public async Task StartSession(Secret secret)
        {
            // Declared outside both try blocks so the outer catch can close it; it stays null if
            // the failure happens before loading, and then nothing is closed.
            StartSessionViewModel viewModel = null;

            try
            {
                try
                {
                    await EnsureConfigurationReady(secret);
                    var launchOption = GetSessionId();
                    viewModel = _mvxViewModelLoader.LoadViewModel(new MvvmCross.ViewModels.MvxViewModelInstanceRequest(typeof(StartSessionViewModel)), null, null) as StartSessionViewModel;

                    // The group is null when either the secret or its bulk-open context is null.
                    var response = await _navigationService.Navigate(viewModel, new StartSessionRequest(secret, launchOption, secret?.BulkOpenContext?.Group)).ConfigureAwait(false);
                    if (secret.Type == SecretType.RemoteAccessKit)
                    {
                        await EndOpenSecretSessionAsync(secret as RecentSecret, launchOption).ConfigureAwait(false);
                    }
                    else
                    {
                        await OpenSession(secret, launchOption).ConfigureAwait(false);
                    }
                }
                catch (LocalStorage.Exceptions.EntityNotFoundException)
                {
                    await _navigationService.Navigate<Dialogs.ViewModels.NotifyDialogViewModel, Dialogs.Interactions.NotificationRequest, Dialogs.Interactions.NotificationResponse>(new Dialogs.Interactions.NotificationRequest("Secret has been been deleted", argument: "Secret Manager")).ConfigureAwait(false);
                    // After the notification, a deleted secret is reported to callers as a
                    // cancellation; the outer catch still closes the view model.
                    throw new OperationCanceledException();
                }
                catch (SecretServer.Exceptions.SecretServerEntityNotFoundException)
                {
                    await _navigationService.Navigate<Dialogs.ViewModels.NotifyDialogViewModel, Dialogs.Interactions.NotificationRequest, Dialogs.Interactions.NotificationResponse>(new Dialogs.Interactions.NotificationRequest("Secret has been been deleted", argument: "Secret Manager")).ConfigureAwait(false);
                    throw new OperationCanceledException();
                }
            }
            catch (Exception ex)
            {
                //Was a problem, undo the navigate
                if (viewModel != null)
                {
                    await _navigationService.Close(viewModel);
                }
                // Rethrows the original exception, keeping its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Protocol-handler secrets activate their own configuration; any other secret needs the
        /// configuration already unlocked, or this throws before a view model is loaded.
        /// </summary>
        private async Task EnsureConfigurationReady(Secret secret)
        {
            if (secret is ProtocolHandlerSecret)
            {
                await _protocolHandlerConfigurationManager.ActivateProtocolHandlerConfiguration();
            }
            else if (!_protocolHandlerConfigurationManager.IsConfigurationUnlocked)
            {
                throw new InvalidOperationException($"{nameof(StartSession)} can only be called if the configuration manager isn't locked");
            }
        }
    }
}
