/*
 * Opens a session for a secret and returns its view model. OpenSession picks the path by secret
 * type: RDP and SSH secrets go through CreateSessionFromDirectLogin, and Secret Server secrets go
 * through Display. Direct login loads credentials first, then either calls CreateSshSession for
 * public-key credentials or calls CreateSession. CreateSession builds the view model and navigates
 * to it.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {

        private async Task<ISessionViewModel> OpenSession(Secret secret, string sessionId)
        {
            ISessionViewModel session;
            // After either branch, the resulting session, its id and the original secret are
            // passed to CreateSecretSession.
            switch (secret.Type)
            {
                case SecretType.Rdp:
                case SecretType.Ssh:
                    session = await CreateSessionFromDirectLogin(secret, sessionId).ConfigureAwait(false);
                    break;
                case SecretType.SecretServer:
                    session = await Display(secret as SecretServerSecret, sessionId).ConfigureAwait(false);
                    break;
                default:
                    // Any other secret type has no session path, so the call fails before
                    // CreateSecretSession runs.
                    throw new NotSupportedException();
            }

            await CreateSecretSession(sessionId, session, secret).ConfigureAwait(false);
            return session;
        }

        private async Task<ISessionViewModel> CreateSession(Secret secret, string sessionId)
        {
            // Each case loads a view model instance, navigates to it with a request holding the
            // typed secret, the session id and any bulk-open group, and then returns that same
            // instance.
            switch (secret.Type)
            {
                case SecretType.Rdp:
                    {
                        var rdpSessionViewModelRequest = new MvxViewModelInstanceRequest(typeof(RdpSessionViewModel));
                        // The instance is loaded first so that the object given to navigation is
                        // the one returned to the caller.
                        var rdpSessionViewModel = _mvxCurrentRequest.LoadViewModel(rdpSessionViewModelRequest, null) as RdpSessionViewModel;
                        await _navigationService.Navigate(rdpSessionViewModel, new CreateRdpSessionRequest(secret as RdpSecret, sessionId, secret.BulkOpenContext?.Group)).ConfigureAwait(false);
                        return rdpSessionViewModel;
                    }
                case SecretType.Ssh:
                    {
                        var sshSessionViewModelRequest = new MvxViewModelInstanceRequest(typeof(SshSessionViewModel));
                        var sshSessionViewModel = _mvxCurrentRequest.LoadViewModel(sshSessionViewModelRequest, null) as SshSessionViewModel;
                        await _navigationService.Navigate(sshSessionViewModel, new CreateSshSessionRequest(secret as SshSecret, sessionId, secret.BulkOpenContext?.Group)).ConfigureAwait(false);
                        return sshSessionViewModel;
                    }
                default:
                    throw new NotSupportedException();
            }
        }

        private async Task<ISessionViewModel> CreateSessionFromDirectLogin(Secret secret, string sessionId)
        {
            // The context is kept aside because LoadCredentialsToSecret returns a secret whose
            // context is then overwritten with the saved one.
            var bulkOpenContext = secret.BulkOpenContext;
            secret = await _credentialManager.LoadCredentialsToSecret(secret);
            secret.BulkOpenContext = bulkOpenContext;
            // In a grouped bulk open, only SSH secrets may continue; for example, an RDP secret
            // with a group cancels the operation.
            if (bulkOpenContext?.Group != null && !(secret is SshSecret))
                throw new OperationCanceledException();

            return secret?.Credentials?.CredentialsType == CredentialsType.PublicKey ? 
                await CreateSshSession(secret, sessionId).ConfigureAwait(false) : 
                await CreateSession(secret, sessionId).ConfigureAwait(false);
        }
    }
}
