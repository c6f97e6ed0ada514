/*
 * Closes session view models held in the shared concurrent dictionary _activeSessionViewModels,
 * either all of them or only those tied to one secret id. Both bulk methods work on a snapshot of
 * the dictionary and hold an app wait state while they run. A session is closed only after
 * TryRemove succeeds, so if another caller removes the same entry first, this loop skips it.
 * CloseSession shuts down the session itself, closes its view and then publishes a closed message.
 */
using AutoMapper;
using FluentValidation;
using MvvmCross.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        /// <summary>
        /// Closes all active sessions
        /// </summary>
        public async Task Close()
        {
            using (var waitState = await AppWaitState.CreateWaitState(_appState))
            {
                //local so can modify while iterating
                var sessions = _activeSessionViewModels.Values.ToList();
                foreach (var session in sessions)
                {
                    // A failed removal means the entry is already gone, so the session is not
                    // closed a second time here.
                    if (_activeSessionViewModels.TryRemove(session.SessionId, out var removedSession))
                    {
                        await CloseSession(session);
                    }
                }
            }
        }

        public async Task CloseSession(ISessionViewModel session)
        {
            try
            {
                // Secret-backed sessions also close their secret session, then run check-in
                // verification on it after that close.
                await session.CloseSession();
                if (session is ISecretSessionViewModel secretSession)
                {
                    await CloseSecretSession(secretSession.SecretSession);
                    await VerifyCheckInIfNecessary(secretSession.SecretSession);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so the view still closes and the closed
                // message is still published.
                _logger.Error($"Failed to close the session: {e}");
            }

            // The wait state is suspended around the view close and restored in the finally block,
            // even if Close throws.
            var waitState = await _appState.DeactivateAppWaitState();
            try
            {
                await _viewDispatcher.Close(session as MvvmCross.ViewModels.MvxViewModel);
            }
            finally
            {
                await _appState.RestoreAppState(waitState);
            }

            // A session without a group publishes a null group id.
            _messenger.Publish(new SessionManagerSessionClosedMessage(this, session.SessionId, session.Group?.Id));
        }


        /// <summary>
        /// Closes all sessions for a particular secret id
        /// </summary>
        public async Task CloseSessionsForSecretId(string secretId)
        {
            using (var waitState = await AppWaitState.CreateWaitState(_appState))
            {
                //local so can modify while iterating
                var sessions = _activeSessionViewModels.Values.ToList();
                foreach (var session in sessions)
                {
                    // Only sessions whose secret matches secretId are closed; the rest stay
                    // active.
                    if (session.Secret.Id == secretId)
                    {
                        if (_activeSessionViewModels.TryRemove(session.SessionId, out var removedSession))
                        {
                            await CloseSession(session);
                        }
                    }
                }
            }
        }

    }
}
