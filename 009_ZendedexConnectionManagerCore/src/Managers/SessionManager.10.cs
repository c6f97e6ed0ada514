using FluentValidation;
using Autofac.Core;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.LocalStorage;
using MvvmCross.Plugin.Messenger;
using System.Threading.Tasks;
using System;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.ExternalStorage;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Manages all SecretSessions
    /// </summary>
    public partial class SessionManager : ISessionManager
    {                
        /// <summary>
        /// Create connection for given secret, e.g. RDP session, SSH session, Pam session
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="sessionViewModel"></param>
        /// <param name="recentSecret"></param>
        public async Task CreateSecretSession(string sessionId, ISessionViewModel sessionViewModel, Secret recentSecret)
        {
            // The indexer replaces any view model already stored under this id instead of throwing
            // on a duplicate key.
            ActiveSessions[sessionId] = sessionViewModel;

            // Protocol handler secrets are never recorded in the recent list.
            if (!(recentSecret is ProtocolHandlerSecret))
            {
                var recent = _mapper.Map<RecentSecret>(recentSecret);
                // ConnectedOn is set by hand because the mapping leaves it unset.
                recent.ConnectedOn = sessionViewModel.CreatedOn; //doesn't map these properties for some reason

                // The recent entry is written on a thread pool thread so the caller does not wait
                // on storage.
                await Task.Run(() => _recentSecretManager.CreateRecentSecret(recent)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// For external launchers to call
        /// </summary>
        /// <param name="sessionId"></param>
        public async Task CreateSession(string sessionId)
        {
            // Unknown session ids are ignored, so no connected message is sent for them.
            if (ActiveSessions.TryGetValue(sessionId, out var sessionViewModel))
            {
                var secretSessionViewModel = sessionViewModel as ISecretSessionViewModel;

                if (secretSessionViewModel != null)
                {
                    // Secret session view models are cast to IScreenshotProvider here, so they
                    // must implement it or this throws.
                    await _connectionDataManager.UpdateSessionClientConnected(secretSessionViewModel.SecretSession, (IScreenshotProvider) secretSessionViewModel).ConfigureAwait(false);
                }

                //Tell the UI to navigate to this screen
                _messenger.Publish(new SessionManagerSessionConnectedMessage(this, sessionId, sessionViewModel.Group?.Id));
            }
        }

        /// <summary>
        /// For external launchers to call
        /// </summary>
        /// <param name="sessionId"></param>
        public async Task CloseSession(string sessionId)
        {
            _log.Debug($"[SessionManager] close session. SessionId: {sessionId}");

            // Closing an id that is not active only logs and returns, so repeated close calls are
            // harmless.
            if (!ActiveSessions.TryGetValue(sessionId, out var model))
            {
                _log.Debug($"[SessionManager] close session. SessionId: {sessionId} was not found");
                return;
            }

            //prevent back button hitting so many times when we've closed the application externally
            var waitState = await _appStateManager.ActivateAppWaitState();

            // The outer try exists so the wait state is restored even if the catch block itself
            // throws.
            try
            {
                // Any exception from navigating, closing, deleting or recreating is caught here,
                // so it never reaches the caller; the outer finally still restores the app state.
                try
                {
                    // The session's screen is navigated to before it is closed, so closing happens
                    // with that view active.
                    await _navigationService.Navigate(new ActiveSessionViewModel { SessionId = model.SessionId });

                    //this is important to allow these windows to close
                    await model.CloseSession();

                    _log.Debug($"[SessionManager] closing view for sessionId: {sessionId}");

                    var sessionViewModel = model as ISecretSessionViewModel;

                    //special case for secret server sessions, need to remove them from the user's list
                    if (sessionViewModel != null)
                    {
                        // Secret server sessions are deleted first, so the closed session no
                        // longer shows in the user's session list.
                        await DeleteSession(sessionViewModel.SecretSession);

                        _log.Debug($"[SessionManager] creating recent secret from session for sessionId: {sessionId}");

                        //we still want to see this in the recent list, it should match what you see in ss web 
                        var recentSecret = await CreateRecentSecretFromSecretSession(sessionViewModel.Secret as SecretServerSecret, sessionViewModel.SecretSession.Launcher, sessionViewModel.SecretSession.PromptFieldValue);

                        // The session id is set on the recent entry before recreating, so the
                        // recreated session keeps the same key in ActiveSessions.
                        recentSecret.SessionId = sessionId;

                        _log.Debug($"[SessionManager] closing view for sessionId: {sessionId} with ss id: {sessionViewModel.SecretSession.SecretServerSessionId} and session id: {sessionViewModel.SecretSession.SessionId}");

                        await sessionViewModel.RecreateSession(recentSecret);
                    }
                    else
                    {
                        //anything else
                        await model.RecreateSession();
                    }
                }
                catch
                {
                    await _navigationService.Close(model as MvxViewModel);

                    // The closed message is only published from this catch block, after the view
                    // was closed, so the interface drops the session only when close, delete or
                    // recreate threw.
                    _messenger.Publish(new SessionManagerSessionClosedMessage(this, model.SessionId, model.Group?.Id));
                }
            }
            finally
            {
                //now re-enable the back button
                await _appStateManager.RestoreAppState(waitState);
            }
        }
    }
}
