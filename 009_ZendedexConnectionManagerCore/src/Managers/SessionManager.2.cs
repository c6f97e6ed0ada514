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
        /// Resolves the adapter registered under the repository type's name and stores it per
        /// repository Id, replacing any adapter stored earlier for that Id.
        /// </summary>
        private ISecretRepositoryAdapter GetAdapter(string repoId)
        {
            var secretRepository = this.c27062a40e871cdab7625cc3f257e89d2.GetRepository(repoId);

            var adapter = cab9e1bb7bcce0b6adf7f58a293fd81fb.ResolveNamed<ISecretRepositoryAdapter>(
                secretRepository.Type.ToString()
            );
            var task = adapter.Connect(secretRepository);



            this.ce5754c14e944618e9e6362387dd38eba[secretRepository.Id] = adapter;

            return adapter;
        }

        private async Task<ISessionViewModel> CreateSession(SecretServerSecret secret, string repoId)
        {
            var adapter = GetAdapter(repoId);

            var repo = this.c27062a40e871cdab7625cc3f257e89d2.GetRepository(repoId);
            // Makes this repository current before the secret value is fetched and the session is
            // opened.
            this.c27062a40e871cdab7625cc3f257e89d2.SetCurrentRepository(repoId);

            
            // The password is fetched through the adapter only when it is missing, so secrets that
            // already carry one skip that call.
            if (secret.Password == null)
            {
                await adapter.GetSecretValue(secret);
            }

            // With no launcher given, the launcher is looked up from the secret, and no Active
            // Directory domain is passed to server resolution.
            var secretSession = await this.CreateSession(secret, null, null);

            return await this.CreateSession(secretSession, secret);
        }

        private async Task<ISessionViewModel> CreateSession(ISecretSession s, SecretServerSecret secret)
        {
            

            // Each view model gets a fresh GUID Id, unrelated to any Id the underlying session
            // has.
            var session = new SecretSessionViewModel(
                    this, c14ef810fc98178e41f69f7479d39fe04, Guid.NewGuid().ToString(), s, secret);

            // The view model is registered before it is returned, so it shows up in GetSessions as
            // soon as the caller gets it.
            await this.AddSessionToRepository(session)             
                       .ConfigureAwait(false);
           
            return session;
        }        

        private Task<ISecretSession> CreateSession(ProtocolHandlerSecret secret)
        {
            return c14ef810fc98178e41f69f7479d39fe04.OpenSession(secret);
        }

        private async Task<ISecretSession> CreateSession(SecretServerSecret secret, SecretLauncher launcher = null, string activeDirectoryDomain = null)
        {
            var s = default(ISecretSession);

            // A launcher already in hand is reused by copying its key into the secret and
            // initializing it again, so only the launcher's own requirements are asked for.
            if (launcher == null)
            {
                // attempt to find a launcher if not specified
                launcher = await c14ef810fc98178e41f69f7479d39fe04.GetLauncher(secret);
            }
            else
            {
                // if we've already launched use the same launcher, this should 
                // prompt only for MFA items that are required from launcher requirements
                secret.TemplateType = launcher.LauncherKey;

                await c14ef810fc98178e41f69f7479d39fe04.InitializeSecret(secret, true);
            }


            if (secret is RemoteDesktopServerSecret remoteDesktop)
            {
                // Opening on the first available server is turned on only when the secret has a
                // domain name.
                remoteDesktop.OpenOnFirstAvailableServer = remoteDesktop.DomainName.HasText();
                remoteDesktop.SelectedServerAddress = await c14ef810fc98178e41f69f7479d39fe04
                                                                        .ResolveFirstAvailableServer(
                                                                                hostAddress: remoteDesktop.ServerAddress,
                                                                                alternateServerAddresses: remoteDesktop.AlternateServerAddresses,
                                                                                activeDirectoryDomain: activeDirectoryDomain);
            }

            // The launcher's key is used as the template Id. When the launcher has no requirement
            // values, null is passed rather than an empty list.
            s = await this.c14ef810fc98178e41f69f7479d39fe04.OpenSession(
                    secretTemplateId: launcher.LauncherKey,
                    requirements: launcher.RequirementValues?.ToList(),
                    secretItems: secret);


            return s;
        }

        private string GetSessionId()
        {
            return Guid.NewGuid().ToString();
        }

        public List<ISessionViewModel> GetSessions()
        {
            // Returns a snapshot copy, so later adds or removes do not change the list a caller
            // holds.
            return this.c444db2db2595a6576bf0de01ea350899.Values.ToList();
        }

        public bool TryGetSession(string sessionId, out ISessionViewModel session)
        {
            return this.c444db2db2595a6576bf0de01ea350899.TryGetValue(sessionId, out session);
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


        public async Task LockSessionToUserInterraction()
        {
            // Waits for the single interaction slot before announcing the interaction. Every call
            // must be paired with exactly one ReleaseSessionToUserInterraction, or later prompts
            // wait forever.
            await this.cff56764b2d0ef9a23ea2aeeeef045b40.WaitAsync();

            // user interactions requires that a user does not perform an action
            // while, say, in a reason MFA dialog
            // hence, there can only be one opened at a time
            Mvx.IoCProvider
                .Resolve<IApplicationMessenger>()
                .Publish(new MvxUserInteractionMessage(true));
        }

        public void ReleaseSessionToUserInterraction()
        {
            var releaseCount = this.cff56764b2d0ef9a23ea2aeeeef045b40.Release();
        }

        public async Task<TResult> SessionToUserInterraction<TViewModel, TParameter, TResult>(string sessionId, TParameter param)
            where TViewModel : IMvxViewModelResult<TResult>
        {
            // An unknown Id throws here, before the lock is taken, so nothing has to be released.
            var session = this.c444db2db2595a6576bf0de01ea350899[sessionId];
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            await this.LockSessionToUserInterraction();

            try
            {
                var result = await navigationService.Navigate<TViewModel, TParameter, TResult>(param);

                return result;
            }
            finally
            {
                // Runs even when navigation throws, so a failed prompt does not block the next
                // one.
                this.ReleaseSessionToUserInterraction();
            }
        }

        public async Task CloseSession(string sessionId)
        {
            // close a session for a given Id
            if (this.c444db2db2595a6576bf0de01ea350899.ContainsKey(sessionId))
            {
                var session = this.c444db2db2595a6576bf0de01ea350899[sessionId];

                // If closing throws, the session stays in the dictionary and the exception reaches
                // the caller.
                await session.CloseSession();

                // if closing is successful, remove it from the active session list
                _ = this.c444db2db2595a6576bf0de01ea350899.TryRemove(sessionId, out _);
            }
            else
            {
                // Closing an Id that is not present is an error, not a no-op.
                throw new SecretServerSessionException($"No session with Id '{sessionId}' currently exists");
            }
        }

        public async Task CloseAllSessions()
        {
            // The keys are copied first, so removals made by CloseSession do not disturb the loop.
            // The first close that throws stops the remaining ones.
            var sessionIds = this.c444db2db2595a6576bf0de01ea350899.Keys.ToList();

            foreach (var sessionId in sessionIds)
            {
                await this.CloseSession(sessionId);
            }
        }

        public async Task CloseSessions(string repositoryId)
        {

            // Collects Ids before closing, so the dictionary is not enumerated while sessions are
            // removed from it.
            var sessionIds = this.c444db2db2595a6576bf0de01ea350899.Values
                                     .Where(x => x.Secret.SecretRepositoryId == repositoryId)
                                     .Select(x => x.Id)
                                     .ToList();

            foreach (var session in sessionIds)
            {
                await this.CloseSession(session);
            }
        }

        public async Task RecreateSession(string sessionId)
        {
            // An unknown Id is ignored here, whereas CloseSession throws for one.
            if (this.c444db2db2595a6576bf0de01ea350899.ContainsKey(sessionId))
            {
                var session = this.c444db2db2595a6576bf0de01ea350899[sessionId];

                // A new underlying session is opened from the same secret. The view model is not
                // replaced here; it is published together with the old Id for listeners to swap
                // in.
                var clonedSession = await this.CreateSession(session.Secret);

                Mvx.IoCProvider
                   .Resolve<IApplicationMessenger>()
                   .Publish(new RecreateSessionMessage(this, sessionId, clonedSession));
            }
        }

        /// <summary>
        /// Handlers for messenger messages are async void, so an exception thrown here cannot be
        /// caught by the publisher. A warning marks the session Idle.
        /// </summary>
        private async void OnSessionWarning(Zendedex.ConnectionManager.SecretServer.Messages.WarningSecretServerSessionMessage message)
        {
            await this.SetSessionStatus(
                                            message.SessionId, 
                                            ViewModels.Sessions.SessionStatus.Idle);
        }

        /// <summary>
        /// Inactivity marks the session for Reconnect rather than closing it.
        /// </summary>
        private async void OnSessionInactivity(Zendedex.ConnectionManager.SecretServer.Messages.InactivitySecretServerSessionMessage message)
        {
            await this.SetSessionStatus(
                                            message.SessionId, 
                                            ViewModels.Sessions.SessionStatus.Reconnect);
        }

        /// <summary>
        /// An end notice marks the session Inactive but leaves it in the dictionary.
        /// </summary>
        private async void OnSessionEnd(Zendedex.ConnectionManager.SecretServer.Messages.EndSecretServerSessionMessage message)
        {
            await this.SetSessionStatus(
                                            message.SessionId, 
                                            ViewModels.Sessions.SessionStatus.Inactive);
        }


        private async void OnRepositoryDeleted(Zendedex.ConnectionManager.Common.Messages.RepositoryDeletedMessage message)
        {
            await this.CloseSessions(message.RepositoryId);
        }

        /// <summary>
        /// Unloading local storage closes sessions from all repositories.
        /// </summary>
        private async void OnLocalStorageUnloaded(Zendedex.ConnectionManager.Common.Messages.LocalStorageUnloadedMessage message)
        {
            await CloseAllSessions();
        }
    }
}
