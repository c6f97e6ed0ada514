/*
 * Opens a secret for display and checks a launcher's prompt value before it is used. For a
 * bulk-open secret, Display rebuilds a bare secret, re-accesses it through the secret server
 * service and takes the returned launchers. It then opens a session through CreateSession for
 * protocol handler secrets or OpenSecretSession otherwise, tags it with the caller's session id
 * and hands it to LaunchSessionAsync. DisplayPasswordPrompt shows its failure dialog under the
 * same semaphore other secret-access work uses.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Exceptions;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        public async Task<ISessionViewModel> Display(
            Common.Models.SecretServerSecret secretBasic,
            string sessionId)
        {
            _log.Debug($"Display sessionId: {sessionId}");

            Common.Models.Secret secret = secretBasic;

            //ITS-1358 recursive accesssecret of criteria selected
            if (secretBasic.IsBulkOpen)
            {
                // The initializer reads BulkOpenContext from secretBasic, since secret is
                // reassigned only after it runs. The rebuilt object is exactly a
                // SecretServerSecret, so bulk secrets never take the protocol handler branch
                // below.
                secret = new Common.Models.SecretServerSecret()
                {
                    SecretRepositoryId = secretBasic.SecretRepositoryId,
                    Id = secretBasic.Id,
                    Name = secretBasic.Name,
                    BulkOpenContext = secret.BulkOpenContext
                };
                var accessResult = await _secretServerService.AccessSecret(secret as Common.Models.SecretServerSecret).ConfigureAwait(false);

                // Any access error other than None aborts the display before a session is opened.
                if (accessResult.AccessSecretError != AccessSecretError.None)
                {
                    throw new SecretAccessDeniedException();
                }

                // The rebuilt secret takes its launchers from the access result.
                ((Common.Models.SecretServerSecret)secret).Launchers = accessResult.Launchers;
            }

            ISecretSession secretSession;

            //it's a protocol handler, so get a real session from Secret server
            if (secret is Common.Models.ProtocolHandlerSecret protocolHandler)
            {
                secretSession = await CreateSession(protocolHandler).ConfigureAwait(false);
            }
            else
            {
                secretSession =
                    await OpenSecretSession(secret as Common.Models.SecretServerSecret, null, null).ConfigureAwait(false);
            }

            //set the identifier to get track of which viewmodel matches which 
            secretSession.SessionId = sessionId;

            // Both ids are logged so a secret server session can be matched to the caller's id.
            _log.Debug($"Display secretSessionId: {secretSession.SecretServerSessionId} sessionId: {secretSession.SessionId}");

            return await LaunchSessionAsync(secretSession, secret as Common.Models.SecretServerSecret).ConfigureAwait(false);
        }

        public async Task<string> DisplayPasswordPrompt(Common.Models.Secret secret, Common.Models.SecretServerSecret secretBasic, SecretLauncher launcherSecret)
        {
            // The password is read before the bulk check, so that read still happens when the
            // secret is then rejected.
            var password = GetSecretPassword(secret);

            if (secret.IsBulkOpen)
            {
                throw new InvalidOperationException("Must be single secret");
            }

            // A null value list lifts Count to null, which is not greater than zero, so the check
            // is skipped. A null password is always rejected here, because FirstOrDefault returns
            // null whether it matches a null entry or finds none.
            if (launcherSecret.IsMultivaluePromptField && launcherSecret.PromptFieldSupportedValues?.Count() > 0 && launcherSecret.PromptFieldSupportedValues.FirstOrDefault(f => f == password) == null)
            {
                // The semaphore keeps this dialog from overlapping other secret-access work, and
                // finally releases it even when navigation throws.
                await _secretAccessSemaphore.WaitAsync();
                try
                {
                    await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                        new NotificationRequest(UIResources.LaunchSecretFailed, secretBasic.Name, null, null, $"{UIResources.InvalidPromptValue} {UIResources.InvalidPromptValue_Detail}", null, null));
                }
                finally
                {
                    _secretAccessSemaphore.Release();
                }
                // Cancellation, not a return value, tells the caller to stop the launch after the
                // user has been notified.
                throw new OperationCanceledException();           
            }

            return password;           
        }
    }
}
