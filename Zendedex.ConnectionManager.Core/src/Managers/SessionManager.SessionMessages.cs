/*
 * Handles Secret Server session messages for the session manager. One handler asks the user
 * whether an inactive session should stay open, and the other closes an ended session without
 * asking. Both wait on _secretAuthenticationSemaphoreSlim first, so they run one at a time with
 * each other. Each looks the session up in _secretServerSessions by id. A session that is closed
 * is removed from the dictionary, closed as a view model and through _secretMapper, and announced
 * with SessionManagerSessionClosedMessage.
 */
using System;
using System.Collections.Concurrent;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.SecretServer.Messages;
#pragma warning disable 4014

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        /// <summary>
        /// Asks whether an inactive session should stay open and closes it otherwise
        /// </summary>
        public async void Handle(InactivitySecretServerSessionMessage message)
        {
            // The semaphore is taken before the try, so the Release in finally only runs once it
            // is held.
            await _secretAuthenticationSemaphoreSlim.WaitAsync();

            // Declared outside the try so finally can restore the app state; it stays null when
            // the session id is unknown.
            IWaitStateScope waitState = null;

            try
            {
                ISessionViewModel sessionViewModel;

                if (_secretServerSessions.TryGetValue(message.Session.SessionId, out sessionViewModel))
                {  
                    // The wait state is entered before navigating, so the app shows it while the
                    // dialog is pending.
                    waitState = await _stageUiThread.ActivateAppWaitState();

                    // Brings the inactive session to the front before the dialog asks about it.
                    await _mvxNavigationService.Navigate(new ActiveSessionViewModel {SessionId = sessionViewModel.SessionId});

                    // True means keep the session open, and nothing else is done in that case.
                    var result = await _mvxNavigationService.Navigate<SessionInactivityDialogViewModel, SessionInactivityDialogRequest, bool>(new SessionInactivityDialogRequest
                    {
                        InactivityMinutes = message.InactivityMinutes,
                        UserActionTimeoutMinutes = message.UserActionTimeoutMinutes
                    });

                    if (!result)
                    {
                        _secretServerSessions.TryRemove(message.Session.SessionId, out sessionViewModel);
                        await sessionViewModel.CloseSession();
                      
                        await _secretMapper.CloseSession(message.Session);
                   
                        await _stageUiThread.DeactivateAppWaitState(waitState);
                        await _mvxNavigationService.Close(sessionViewModel as MvxViewModel);

                        // When the session has no group, null is published as the group id.
                        _mvxMessenger.Publish(new SessionManagerSessionClosedMessage(this, sessionViewModel.SessionId, sessionViewModel.Group?.Id));
                        sessionViewModel = null;
                    }
                }
            }
            finally
            {
                // Runs on every path, including exceptions from the dialog or the close calls.
                await _stageUiThread.RestoreAppState(waitState);
                _secretAuthenticationSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Closes a session after a message is received
        /// </summary>
        public async void Handle(EndSecretServerSessionMessage message)
        {
            await _secretAuthenticationSemaphoreSlim.WaitAsync();

            try
            {
                IWaitStateScope waitState = null;

                if (_secretServerSessions.TryGetValue(message.Session.SessionId, out var sessionViewModel))
                {
                    // While settings are active, the wait state and the view closing are skipped,
                    // but the session is still removed, closed and announced.
                    if (!_settingsActive)
                    {
                        waitState = await _stageUiThread.ActivateAppWaitState();
                    }

                    // TryGetValue only checked that the session is present; this removal decides
                    // whether CloseSession is called on the view model.
                    if (_secretServerSessions.TryRemove(message.Session.SessionId, out sessionViewModel))
                    {                        
                        await sessionViewModel.CloseSession();
                    }

                    // The mapped session is closed whether or not the removal above succeeded.
                    await _secretMapper.CloseSession(message.Session);

                    if (!_settingsActive)
                    {
                        await _stageUiThread.DeactivateAppWaitState(waitState);
                        await _mvxNavigationService.Close(sessionViewModel as MvxViewModel);
                    }

                    _mvxMessenger.Publish(new SessionManagerSessionClosedMessage(this,
                        sessionViewModel.SessionId, sessionViewModel.Group?.Id));

                    sessionViewModel = null;
                }
                else
                {
                    // Nothing else happens for an unknown session id, and the semaphore is still
                    // released in finally.
                    _logger.Trace(
                        $"There session ended but cannot find session view model, session id {message.Session.SessionId}");
                }

                // waitState is still null here when settings are active or the session was not
                // found.
                await _stageUiThread.RestoreAppState(waitState);
            }
            finally
            {
                _secretAuthenticationSemaphoreSlim.Release();
            }
        }
    }
}
