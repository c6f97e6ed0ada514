using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Members the session manager's pieces call and no piece declares, written from their callers.
    /// </summary>
    public partial class SessionManager
    {
        private readonly ConcurrentDictionary<string, SessionStatus> _sessionStatuses = new ConcurrentDictionary<string, SessionStatus>();

        /// <summary>
        /// Records a session's status (SessionLifecycle). An opened session is brought to the front (Navigation's
        /// NavigateToSession); a connected client is reported to the server session and announced
        /// (CreateSecretSession's CreateSession(sessionId)).
        /// </summary>
        private async Task SetSessionStatus(string sessionId, SessionStatus status)
        {
            _sessionStatuses[sessionId] = status;
            switch (status)
            {
                case SessionStatus.OpenedSession:
                    await NavigateToSession(sessionId);
                    break;
                case SessionStatus.ConnectedClient:
                    await CreateSession(sessionId);
                    break;
            }
        }

        /// <summary>
        /// Opens one secret of a bulk open (BulkOpenSessions): for this open the secret carries the
        /// bulk context, so its session joins the context's group and a bulk open asks nothing; the
        /// secret's own context is put back afterwards.
        /// </summary>
        private async Task CreateSession(Secret secret, BulkOpenContext bulkOpenContext)
        {
            var previousContext = secret.BulkOpenContext;
            secret.BulkOpenContext = bulkOpenContext;
            try
            {
                await CreateSession(secret);
            }
            finally
            {
                secret.BulkOpenContext = previousContext;
            }
        }

        /// <summary>
        /// Opens the SSH session view for a connection whose credentials are a public key (OpenSession).
        /// </summary>
        private async Task<ISessionViewModel> CreateSshSession(Secret secret, string sessionId)
        {
            var sshSessionViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelInstanceRequest(typeof(SshSessionViewModel)), null) as SshSessionViewModel;
            await _navigationService.Navigate(sshSessionViewModel, new CreateSshSessionRequest(secret as SshSecret, sessionId, secret.BulkOpenContext?.Group)).ConfigureAwait(false);
            return sshSessionViewModel;
        }

        /// <summary>
        /// The password a connection carries (Display's DisplayPasswordPrompt), null for kinds without one.
        /// </summary>
        private static string GetSecretPassword(Secret secret)
        {
            switch (secret)
            {
                case RdpSecret rdpSecret:
                    return rdpSecret.Password;
                case SshSecret sshSecret:
                    return sshSecret.Password;
                case SecretServerSecret secretServerSecret:
                    return secretServerSecret.Password;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Logs which launched connection a server session opened for which entry (InternalOpenSession).
        /// </summary>
        private void LogSession(ISecretSession session, Secret secret, Secret launchedSecret)
        {
            _log.Debug($"Secret Server Session Id: {session.SecretServerSessionId}. Session Id: {session.SessionId}. Secret: {secret?.Name} ({secret?.Type}), launched as {launchedSecret?.Type} on {session.ComputerName}");
        }

        /// <summary>
        /// Checks a server entry back in once its session closes (CloseSessions), when the server reports it
        /// checked out by this user.
        /// </summary>
        private async Task VerifyCheckInIfNecessary(ISecretSession secretSession)
        {
            if (secretSession?.SecretServerSecret != null && !(secretSession.SecretServerSecret is ProtocolHandlerSecret))
            {
                var secretData = await _secretServerSecretManager.AccessSecret(secretSession.SecretServerSecret).ConfigureAwait(false);
                if (secretData.IsCheckedOutByMe)
                {
                    await _secretServerSecretManager.CheckinSecret(secretSession.SecretServerSecret).ConfigureAwait(false);
                }
            }
        }
    }
}
