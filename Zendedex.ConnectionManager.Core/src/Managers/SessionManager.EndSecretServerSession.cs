/*
 * Handles a secret-server session that ends with an error: it removes the session, shows the error
 * and closes the session. It also offers a helper that closes a secret session and reports any
 * failure. The handler takes a shared semaphore so it does not overlap other app-state changes,
 * and it restores app state in its finally block.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        /// <summary>
        /// Steps are ordered so the wait state is active while the session view is shown and closed
        /// and the error dialog is awaited; the session view closes only after the wait state ends.
        /// </summary>
        private async void OnEndSecretServerSession(EndSecretServerSessionMessage message)
        {
            IWaitStateScope state = null;

            try
            {
                await appStateSemaphore.WaitAsync();

                // Removal happens under the semaphore, so a duplicate end message for the same id
                // finds nothing and returns.
                if (!sessions.TryRemove(message.Session.SessionId, out var session)) return;

                state = await appStateManager.ActivateAppWaitState();
                await navigationService.Navigate(new ActiveSessionViewModel { SessionId = session.SessionId});
                await session.CloseSession();
                // Waits for the user to dismiss the error dialog, which is tagged with the session
                // id, before the factory closes the session.
                var result = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(TranslationKeys.Error, message.ErrorMessage) { Tag = message.Session.SessionId });
                await sessionFactory.CloseSession(message.Session);
                await appStateManager.DeactivateAppWaitState(state);
                await navigationService.Close(session as MvxViewModel);

                // The group id is null when the session has no group.
                messenger.Publish(new SessionManagerSessionClosedMessage(this, session.SessionId, session.Group?.Id));

                session = null;
            }
            finally
            {
                // Also runs on the early-return path, with state still null.
                await appStateManager.RestoreAppState(state);
                appStateSemaphore.Release();
            }
        }

        /// <summary>
        /// Never lets close failures escape: the message is shown to the user and the full
        /// exception is logged.
        /// </summary>
        private async Task CloseSecretSession(ISecretSession session)
        {
            try
            {
                await sessionFactory.CloseSession(session).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await appNotificationService.ShowErrorMessageToUser(ex.Message);
                logger.Error(string.Format("SessionManager.CloseSecretSession: {0}", ex));
            }
        }
    }
}
