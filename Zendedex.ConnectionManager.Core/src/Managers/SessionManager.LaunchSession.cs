/*
 * Opens the session view model that matches a secret's type, and reopens a recently used secret by
 * fetching it again from where it is stored. LaunchSessionAsync loads a view model for an RDP, SSH
 * or external-application secret, navigates to it with a request built from the secret, the
 * session and any bulk-open group, and returns that same instance. EndOpenSecretSessionAsync reads
 * the secret through the Secret Server service or through a repository adapter and hands it to
 * OpenSession. If either not-found exception escapes, it removes the recent-secret entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Groups;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.LocalStorage.Exceptions;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <inheritdoc />
    public partial class SessionManager : ISessionManager
    {
        /// <inheritdoc />
        public async Task<ISessionViewModel> LaunchSessionAsync(ISecretSession secretSession, SecretServerSecret secret)
        {
            Logger.Debug($"Secret Server Session Id: {secretSession.SecretServerSessionId}. Stack. {secretSession.SessionId}");

            // The type on the session's secret, not on the separate secret argument, chooses the
            // view model.
            var secretType = secretSession.Secret.Type;
            switch (secretType)
            {
                case SecretType.Rdp:
                {
                    var sessionViewModelRequest = new MvxViewModelInstanceRequest(typeof(SecretServerRdpSessionViewModel));
                    // The instance is loaded before navigating so the caller gets back the very
                    // object that was navigated to. The null argument passes no saved state.
                    var recentRdpSessionViewModel = MvxViewModelLoader.LoadViewModel(sessionViewModelRequest,null) as SecretServerRdpSessionViewModel;

                    // Navigation is awaited, so the view model is returned only after navigation
                    // with the request completes. The group is null when the secret has no
                    // bulk-open context.
                    await MvxNavigationService.Navigate(recentRdpSessionViewModel, 
                            new CreateSecretServerRdpSessionRequest(secret,
                                secretSession, secretSession.SessionId, secret.BulkOpenContext?.Group))
                        .ConfigureAwait(false);

                    Logger.Debug($"Secret Server Session Id: {secretSession.SecretServerSessionId}. Stack. {secretSession.SessionId}");

                    return recentRdpSessionViewModel;
                }
                case SecretType.Ssh:
                {
                    var sessionViewModelRequest = new MvxViewModelInstanceRequest(typeof(SecretServerSshSessionViewModel));
                    var recentSshSessionViewModel = MvxViewModelLoader.LoadViewModel(sessionViewModelRequest,null) as SecretServerSshSessionViewModel;

                    // This is the same load, navigate and return sequence as the RDP case, using
                    // the SSH view model and request type.
                    await MvxNavigationService.Navigate(recentSshSessionViewModel,
                            new CreateSecretServerSshSessionRequest(secret,
                                secretSession, secretSession.SessionId, secret.BulkOpenContext?.Group))
                        .ConfigureAwait(false);

                    Logger.Debug($"Secret Server Session Id: {secretSession.SecretServerSessionId}. Stack. {secretSession.SessionId}");

                    return recentSshSessionViewModel;
                }
                case SecretType.ExternalApplication:
                {
                    var sessionViewModelRequest = new MvxViewModelInstanceRequest(typeof(SecretServerExternalAppSessionViewModel));
                    var recentAppSessionViewModel = MvxViewModelLoader.LoadViewModel(sessionViewModelRequest,null) as SecretServerExternalAppSessionViewModel;

                    // This is the same sequence again, for secrets that launch an external
                    // application.
                    await  MvxNavigationService.Navigate(recentAppSessionViewModel,
                            new CreateSecretServerExternalAppSessionRequest(secret,
                                secretSession, secretSession.SessionId, secret.BulkOpenContext?.Group))
                        .ConfigureAwait(false);

                    Logger.Debug($"Secret Server Session Id: {secretSession.SecretServerSessionId}. Stack. {secretSession.SessionId}");

                    return recentAppSessionViewModel;
                }
                default:
                {
                    // Any other secret type throws before a view model is loaded.
                    throw new NotSupportedException();
                }
            }
        }

        /// <inheritdoc />
        public async Task EndOpenSecretSessionAsync(RecentSecret recentSecret, string sessionId)
        {
            // Only the two not-found handlers set this. The finally block reads it, so cleanup
            // runs without swallowing the exception.
            var secretNotFound = false;
            Secret secret = default;

            try
            {
                if (recentSecret.IsSecretServerSecret())
                {
                    // Only the repository id, id and name are copied into the lookup object. The
                    // wizard's result becomes the secret passed to OpenSession.
                    secret = await _secretServerService.AccessSecretWizard(new SecretServerSecret
                    {
                        SecretRepositoryId = recentSecret.SecretRepositoryId,
                        Id = recentSecret.Id,
                        Name = recentSecret.Name
                    }).ConfigureAwait(false);

                }
                else
                {
                    // A cached adapter for the repository is reused when present. Otherwise one is
                    // created for this call only, because this method does not add it to
                    // AdapterMap.
                    if (!AdapterMap.TryGetValue(recentSecret.SecretRepositoryId, out var repositoryAdapter))
                    {
                        repositoryAdapter = await _secretRepositoriesProvider.CreateRepositoryAdapter(recentSecret.SecretRepositoryId).ConfigureAwait(false);
                    }

                    secret = await repositoryAdapter.GetSecret(recentSecret.Id).ConfigureAwait(false);
                }


                // OpenSession runs inside the same try block, so a not-found exception raised
                // while opening also removes the recent entry.
                await OpenSession(secret, sessionId).ConfigureAwait(false);
            }
            catch (EntityNotFoundException)
            {
                secretNotFound = true;
                // Rethrowing passes the error on to the caller, and the finally block runs as the
                // exception propagates.
                throw;
            }
            catch (SecretServerEntityNotFoundException)
            {
                secretNotFound = true;
                throw;
            }
            finally
            {
                // On success, or on any other exception, the recent-secret list is left unchanged.
                if (secretNotFound)
                {
                    UserInteractionHandling.DeleteRecentSecret(recentSecret);
                    // Subscribers are told the repository id and secret id of the removed entry.
                    Messenger.Publish(new RecentSecretDeletedMessage(this, recentSecret.SecretRepositoryId,recentSecret.Id));
                }
            }
        }
    }
}
