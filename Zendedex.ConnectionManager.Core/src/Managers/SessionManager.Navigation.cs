/*
 * Switches the app to an open session's view and runs navigation or warning dialogs inside that
 * session, serializing this work through the shared _semaphoreSlim. NavigateInSession and
 * OnWarningSessionMessage each acquire the semaphore and release it in a finally block.
 * WaitForLockAsync acquires the same semaphore but does not release it, so its caller holds the
 * lock until releasing it elsewhere. Ids missing from _sessions skip the session switch.
 */
using MvvmCross;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer.Messages;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Core.Dialogs;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Manager used to handle any session related actions
    /// </summary>
    public partial class SessionManager : ISessionManager
    {
        public async Task NavigateToSession(string sessionId)
        {
            ISessionViewModel sessionInstance;
            // An unknown session id makes this a no-op rather than an error.
            if (_sessions.TryGetValue(sessionId, out sessionInstance))
            {
                await _navigationService.Navigate(new ActiveSessionViewModel { SessionId = sessionInstance.SessionId });
            }
        }
        public async Task<TResult> NavigateInSession<TViewModel, TParameter, TResult>(string sessionId, TParameter parameter)
        where TViewModel : IMvxViewModelResult<TResult>
        {
            // Held across both navigations so a warning dialog cannot interleave between switching
            // to the session and opening the target view model.
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            TResult result;
            try
            {
                ISessionViewModel sessionInstance;
                if (_sessions.TryGetValue(sessionId, out sessionInstance))
                {
                    await _navigationService.Navigate(new ActiveSessionViewModel { SessionId = sessionInstance.SessionId }).ConfigureAwait(false);
                }
                // This runs even when the session id is unknown, so the view model then opens over
                // whatever view is current.
                var localResult = await _navigationService.Navigate<TParameter, TResult>(typeof(TViewModel), parameter).ConfigureAwait(false);
                result = localResult;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
            return result;
        }
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions through a
        /// Task.
        /// </summary>
        public async void OnWarningSessionMessage(Zendedex.ConnectionManager.SecretServer.Messages.WarningSecretServerSessionMessage message)
        {
            await _semaphoreSlim.WaitAsync();
            IWaitStateScope waitStateScope = null;
            // The exception is held here so the wait state is restored and the semaphore released
            // before it is rethrown.
            object exception = null;
            try
            {
                ISessionViewModel sessionInstance;
                if (_sessions.TryGetValue(message.Session.SessionId, out sessionInstance))
                {
                    waitStateScope = await _waitStateService.ActivateAppWaitState();

                    await _navigationService.Navigate(new ActiveSessionViewModel { SessionId = sessionInstance.SessionId });

                    // Tag ties the dialog to the session that raised the warning.
                    await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                        new NotificationRequest(R.v2_7_growl_notification_window_title_warning,
                            message.Message) { Tag = message.Session.SessionId });
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                // waitStateScope is still null when the session was not found.
                await _waitStateService.RestoreAppState(waitStateScope);
                _semaphoreSlim.Release();

                if (exception != null)
                {
                    // Rethrowing via ExceptionDispatchInfo keeps the original stack trace.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture((Exception)exception).Throw();
                }
            }
        }
        public async Task WaitForLockAsync()
        {
            await _semaphoreSlim.WaitAsync();
        }
    }
}
