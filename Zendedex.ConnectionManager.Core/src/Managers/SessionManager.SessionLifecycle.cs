/*
 * Tracks the life of open sessions held in the shared _sessions map, keyed by session id. It sets
 * session statuses, closes one session, all sessions or those of one repository, and recreates a
 * session in place. Secret server and local storage messages are routed into SetSessionStatus or
 * the close methods. Dialogs that need the user go through _sessionSemaphore, so every
 * LockSessionToUserInterraction needs a matching ReleaseSessionToUserInterraction;
 * SessionToUserInterraction pairs the two for callers.
 */
using Autofac;
using CsvHelper;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Rebex.Net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        /// <summary>
        /// Looks up the repository, picks an adapter by its type and stores it in _repos under the
        /// repository id, replacing any earlier adapter for that id. The Connect task is started
        /// but not awaited, so the adapter is returned and cached before connecting finishes.
        /// </summary>
        private ISecretRepositoryAdapter GetAdapter(string repoId)
        {
            var secretRepository = _secretRepositoriesProvider.GetRepository(repoId);

            // Adapters are named registrations in the Autofac scope, keyed by the string name of
            // the repository's Type value.
            var adapter = _scope.ResolveNamed<ISecretRepositoryAdapter>(
                secretRepository.Type.ToString()
            );
            var task = adapter.Connect(secretRepository);



            _repos[secretRepository.Id] = adapter;

            return adapter;
        }

        private Task<ISecretSession> CreateSession(ProtocolHandlerSecret secret)
        {
            return _secretSessionManager.OpenSession(secret);
        }

        /// <summary>
        /// Each call yields a new GUID string, so two sessions never share an id.
        /// </summary>
        private string GetSessionId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns a new list, so callers can walk it while sessions are added or removed.
        /// </summary>
        public List<ISessionViewModel> GetSessions()
        {
            return _sessions.Values.ToList();
        }

        public bool TryGetSession(string sessionId, out ISessionViewModel session)
        {
            return _sessions.TryGetValue(sessionId, out session);
        }



        public async Task UpdateSessionClientConnected(string sessionId)
        {
            await this.SetSessionStatus(
                            sessionId, 
                            ViewModels.Sessions.SessionStatus.ConnectedClient);

        }

        public async Task OpenSession(string sessionId)
        {
            await this.SetSessionStatus(
                            sessionId, 
                            ViewModels.Sessions.SessionStatus.OpenedSession);

        }


        /// <summary>
        /// Blocks until any other caller has released the semaphore, and only then tells the UI
        /// that user interaction is active.
        /// </summary>
        public async Task LockSessionToUserInterraction()
        {
            await _sessionSemaphore.WaitAsync();

            // user interactions requires that a user does not perform an action
            // while, say, in a reason MFA dialog
            // hence, there can only be one opened at a time
            Mvx.IoCProvider
                .Resolve<IMvxMessenger>()
                .Publish(new MvxUserInteractionMessage(this, true));
        }

        /// <summary>
        /// The unlock message is published before the semaphore is released, so it reaches the UI
        /// before another waiter can lock and publish its own lock message.
        /// </summary>
        public void ReleaseSessionToUserInterraction()
        {
            Mvx.IoCProvider
                .Resolve<IMvxMessenger>()
                .Publish(new MvxUserInteractionMessage(this, false));

            var releaseCount = _sessionSemaphore.Release();
        }

        public async Task<TResult> SessionToUserInterraction<TViewModel, TParameter, TResult>(string sessionId, TParameter param)
            where TViewModel : IMvxViewModelResult<TResult>
        {
            // An unknown id fails here, before the lock is taken, so nothing has to be released.
            var session = _sessions[sessionId];
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            // The lock is taken outside the try, so a failed wait never reaches the release in
            // finally.
            await this.LockSessionToUserInterraction();

            try
            {
                var result = await navigationService.Navigate<TViewModel, TParameter, TResult>(param);

                return result;
            }
            finally
            {
                // Runs even when navigation throws, so a failed dialog does not leave later
                // interactions blocked.
                this.ReleaseSessionToUserInterraction();
            }
        }

        public async Task CloseSession(string sessionId)
        {
            // close a session for a given Id
            if (_sessions.ContainsKey(sessionId))
            {
                var session = _sessions[sessionId];

                // If closing throws, the removal below is skipped and the session stays listed.
                await this.CloseSession(session);

                // if closing is successful, remove it from the active session list
                _ = _sessions.TryRemove(sessionId, out _);
            }
            else
            {
                // Unlike RecreateSession, an unknown id is an error here.
                throw new InvalidOperationException($"No session with Id '{sessionId}' currently exists");
            }
        }

        public async Task CloseAllSessions()
        {
            // The keys are copied first because each CloseSession call removes an entry. Sessions
            // close one after another, and the first failure stops the rest.
            var sessionIds = _sessions.Keys.ToList();

            foreach (var sessionId in sessionIds)
            {
                await this.CloseSession(sessionId);
            }
        }

        public async Task CloseSessions(string repositoryId)
        {

            // Picks the sessions whose secret belongs to the given repository and copies their ids
            // before closing any of them.
            var sessionIds = _sessions.Values
                                     .Where(x => x.Secret.SecretRepositoryId == repositoryId)
                                     .Select(x => x.SessionId)
                                     .ToList();

            foreach (var session in sessionIds)
            {
                await this.CloseSession(session);
            }
        }

        public async Task RecreateSession(string sessionId)
        {
            // An unknown id is ignored without error.
            if (_sessions.ContainsKey(sessionId))
            {
                var session = _sessions[sessionId];

                if (session is ISecretSessionViewModel secretSessionViewModel)
                {
                    // The same launcher and prompt value are used again for the new server session.
                    var previous = secretSessionViewModel.SecretSession;
                    // A ProtocolHandlerSecret reopens through the secret session manager. Any
                    // other secret goes through OpenSecretSession with the launcher and prompt
                    // value stored on the previous session.
                    var clonedSession = previous.SecretServerSecret is ProtocolHandlerSecret protocolHandlerSecret
                        ? await this.CreateSession(protocolHandlerSecret)
                        : await this.OpenSecretSession(previous.SecretServerSecret, previous.Launcher, previous.PromptFieldValue);
                    // The new session keeps the old id, so the _sessions key and the view model
                    // still match it.
                    clonedSession.SessionId = sessionId;

                    // The view model takes the new session in place of the old one.
                    await secretSessionViewModel.RecreateSession(clonedSession);
                }
                else
                {
                    // Sessions that are not secret sessions rebuild themselves.
                    await session.RecreateSession();
                }
            }
        }

        /// <summary>
        /// Handlers are async void, so any exception in SetSessionStatus is not seen by the
        /// publisher. A warning marks the session Idle.
        /// </summary>
        private async void OnSessionWarning(Zendedex.ConnectionManager.SecretServer.Messages.WarningSecretServerSessionMessage message)
        {
            await this.SetSessionStatus(
                                            message.Session.SessionId, 
                                            ViewModels.Sessions.SessionStatus.Idle);
        }

        /// <summary>
        /// Inactivity moves the session to Reconnect.
        /// </summary>
        private async void OnSessionInactivity(Zendedex.ConnectionManager.SecretServer.Messages.InactivitySecretServerSessionMessage message)
        {
            await this.SetSessionStatus(
                                            message.Session.SessionId, 
                                            ViewModels.Sessions.SessionStatus.Reconnect);
        }

        /// <summary>
        /// An ended server session becomes Inactive but stays in _sessions until it is closed.
        /// </summary>
        private async void OnSessionEnd(Zendedex.ConnectionManager.SecretServer.Messages.EndSecretServerSessionMessage message)
        {
            await this.SetSessionStatus(
                                            message.Session.SessionId, 
                                            ViewModels.Sessions.SessionStatus.Inactive);
        }


        /// <summary>
        /// Deleting a repository closes every session opened from its secrets.
        /// </summary>
        private async void OnRepositoryDeleted(Zendedex.ConnectionManager.Common.Messages.RepositoryDeletedMessage message)
        {
            await this.CloseSessions(message.RepositoryId);
        }

        /// <summary>
        /// Unloading local storage closes all sessions.
        /// </summary>
        private async void OnLocalStorageUnloaded(Zendedex.ConnectionManager.Common.Messages.LocalStorageUnloadedMessage message)
        {
            await CloseAllSessions();
        }
    }
}
