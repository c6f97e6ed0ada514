/*
 * Opens, tracks and closes connection sessions for secrets. CreateSession resolves an elevated
 * privilege secret from the secret's credentials, or else uses a mapped copy of the secret itself.
 * It reuses an existing session for the same secret id unless configuration says otherwise;
 * otherwise it opens a view model under an app wait state, copies credentials and proxy settings
 * into it, and stores it in _sessions keyed by secret id. BulkOpenSessions asks the user once,
 * then opens secrets one after another with cancellation checks and a shared throttle. Messenger
 * handlers registered in the constructor close every local storage session when the repository is
 * locked, deleted or unloaded.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.RecentSecrets;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.SecretServer;
using Autofac;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Core.Configuration;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IMvxMessenger _messenger;
        private readonly IRecentSecretProvider _recentSecretProvider;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;
        private readonly IAppWaitStateManager _appWaitStateManager;
        private readonly ISecretSessionManager _secretSessionManager;
        private readonly IErrorProcessingManager _errorProcessingManager;
        private readonly ILocalRepositoryContentManager _localSecretManager;
        private readonly ILifetimeScope _scope;
        readonly ISecretServerSecretManager _secretServerSecretManager;
        private ConcurrentDictionary<string, ISecretRepositoryAdapter> _repos = new ConcurrentDictionary<string, ISecretRepositoryAdapter>();
        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly IConfigurationManager _configurationManager;
        /// <summary>
        /// Open sessions keyed by secret id. CreateSession adds an entry or replaces the one
        /// already there, and the status checks and messenger handlers read it.
        /// </summary>
        private ConcurrentDictionary<string, ISessionViewModel> _sessions = new ConcurrentDictionary<string, ISessionViewModel>();
        SemaphoreSlim _bulkOpenSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Seven slots shared by all BulkOpenSessions calls. Within one call each session is
        /// awaited before the next starts, so seven is a limit across concurrent bulk opens.
        /// </summary>
        SemaphoreSlim _throttlingSemaphore = new SemaphoreSlim(7, 7);
        private readonly IMapper _mapper;
        readonly MvvmCross.Logging.IMvxLog _log;
        /// <summary>
        /// The subscription tokens are held in fields because MvvmCross drops a subscription once
        /// its token is garbage-collected.
        /// </summary>
        private readonly MvxSubscriptionToken _endSecretServerSessionToken;
        private readonly MvxSubscriptionToken _warningSecretServerSessionMessageToken;
        private readonly MvxSubscriptionToken _inactivitySecretServerSessionMessageToken;
        private readonly MvxSubscriptionToken _repositoryLockedToken;
        private readonly MvxSubscriptionToken _repositoryDeleteMessageToken;
        private readonly MvxSubscriptionToken _localStorageUnloadedMessageToken;


        #region Constructors
        public SessionManager(ILifetimeScope scope, IMvxNavigationService navigationService, IMvxViewModelLoader viewModelLoader, IMapper mapper, IMvxMessenger messenger,
            IRecentSecretProvider recentSecretProvider, ISecretRepositoriesProvider secretRepositoriesProvider, IAppSettings appSettings,
            IAppWaitStateManager appWaitStateManager, ISecretSessionManager secretSessionManager, IErrorProcessingManager errorProcessingManager, IMvxLogProvider logProvider,
            ILocalRepositoryContentManager localSecretManager, ISecretServerSecretManager secretServerSecretManager, ILocalization localization, IConfigurationManager configurationManager)
        {
            _scope = scope;
            _navigationService = navigationService;
            _viewModelLoader = viewModelLoader;
            _mapper = mapper;
            _messenger = messenger;
            _appSettings = appSettings;
            _recentSecretProvider = recentSecretProvider;
            _secretRepositoriesProvider = secretRepositoriesProvider;
            _secretSessionManager = secretSessionManager;
            _appWaitStateManager = appWaitStateManager;
            _errorProcessingManager = errorProcessingManager;
            _localSecretManager = localSecretManager;
            _secretServerSecretManager = secretServerSecretManager;
            _localization = localization;
            _configurationManager = configurationManager;
            _log = logProvider.GetLogFor<SessionManager>();
            // SubscribeOnMainThread delivers each message on the UI thread, so the handlers below
            // run there.
            _endSecretServerSessionToken = messenger.SubscribeOnMainThread<EndSecretServerSessionMessage>(OnEndSecretServerSession);
            _warningSecretServerSessionMessageToken = messenger.SubscribeOnMainThread<WarningSecretServerSessionMessage>(OnWarningSessionMessage);
            _inactivitySecretServerSessionMessageToken = messenger.SubscribeOnMainThread<InactivitySecretServerSessionMessage>(Handle);
            _repositoryLockedToken = messenger.SubscribeOnMainThread<RepositoryLockedMessage>(OnRepositoryLocked);
            _repositoryDeleteMessageToken = messenger.SubscribeOnMainThread<RepositoryDeletedMessage>(OnRepositoryDeletedMessage);
            _localStorageUnloadedMessageToken = messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(OnLocalStorageUnloadedMessage);
        }
        #endregion

        #region PublicMethods

        /// <summary>
        /// True as soon as any session is tracked, whatever its type.
        /// </summary>
        public bool CheckActiveSessionsRunning()
        {
            return _sessions.Count > 0;
        }

        public bool CheckExternalApplicationsRunning()
        {
            var externalApplicationsRunning = false;
            // Works on a list snapshot of the values, so sessions added or removed during the loop
            // do not affect this check.
            var copy = _sessions.Values.ToList();
            foreach (var session in copy)
            {
                if (session is ISecretSessionViewModel secretSessionViewModel)
                {
                    // Only secret sessions whose launcher is an external secret count. The loop
                    // stops at the first match, so finding one among many sessions ends the scan
                    // early.
                    if(secretSessionViewModel.SecretSession.Launcher.Type == SecretType.ExternalSecret)
                    {
                        externalApplicationsRunning = true;
                        break;
                    }
                }
            }

            return externalApplicationsRunning;
        }

        /// <summary>
        /// Asks the user before doing anything, then opens each secret in order. With a null
        /// context there is no cancellation and no expedite, so every secret takes the throttled
        /// path.
        /// </summary>
        public async Task BulkOpenSessions(IEnumerable<Secret> secrets, BulkOpenContext bulkOpenContext)
        {
            var userinput = _localization.Get("Session_BulkOpen", secrets.Count());
            // A false answer from the user returns before any session is opened.
            var result = await _errorProcessingManager.AskUser(userinput, _localization.Get("Session_TakesALongTime"), _localization.Get("Session_Proceed"), _localization.Get("Session_Cancel"));
            if(!result)
            {
                _log.Debug($"User cancelled bulk launch");
                return;
            }

            foreach (var secret in secrets)
            {
                // Cancellation is checked before each secret. Secrets already opened stay open,
                // and only the remaining ones are skipped.
                if(bulkOpenContext?.CancellationToken?.IsCancellationRequested == true)
                {
                    break;
                }
                else if(bulkOpenContext?.Expedite == true)
                {
                    // The expedite path skips the throttle and has no catch here, so an exception
                    // from this call ends the loop and reaches the caller.
                    await CreateSession(secret, bulkOpenContext);
                }
                else
                {
                    // Waits for one of the seven shared slots. This only blocks when other bulk
                    // opens are holding slots at the same moment.
                    await _throttlingSemaphore.WaitAsync();
                    try
                    {
                        // Cancellation is checked again after the slot is acquired, because the
                        // wait may have taken a long time. The break still runs the finally block,
                        // so the slot is returned.
                        if (bulkOpenContext?.CancellationToken?.IsCancellationRequested == true)
                        {
                            _log.Debug($"Bulk launch stopped before opening {secret.Name}");
                            break;
                        }

                        // Open next session
                        await CreateSession(secret, bulkOpenContext);
                    }
                    catch (Exception ex)
                    {
                        // On the throttled path a failing secret is passed to error processing and
                        // the loop carries on with the next secret.
                        await _errorProcessingManager.ProcessException(ex);
                    }
                    finally
                    {
                        // Releases the slot on success, failure or cancellation, so the semaphore
                        // count returns to seven.
                        _throttlingSemaphore.Release();
                    }
                }
            }

            _log.Debug($"Bulk open completed");
        }

        /// <summary>
        /// Produces an AutoMapper copy of the secret as its own concrete type. Only RDP, SSH and
        /// secrets-server secrets are accepted; any other type throws InvalidOperationException.
        /// </summary>
        private Secret MapSecret(Secret secret)
        {
            Secret copiedSecret = null;
            switch (secret.Type)
            {
                case SecretType.RdpSecret:
                    copiedSecret = _mapper.Map<RdpSecret, RdpSecret>(secret as RdpSecret);
                    break;

                case SecretType.SshSecret:
                    copiedSecret = _mapper.Map<SshSecret, SshSecret>(secret as SshSecret);
                    break;

                case SecretType.SecretServerSecret:
                    copiedSecret = _mapper.Map<SecretServerSecret, SecretServerSecret>(secret as SecretServerSecret);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return copiedSecret;
        }

        /// <summary>
        /// Entry point for opening one secret. Credentials that point at another secret on a
        /// secrets server cause that secret to be fetched and used as the elevated privilege
        /// source. Otherwise a copy of the secret itself supplies the credentials, so
        /// UpdateSecretSession copies the secret's own values back onto it.
        /// </summary>
        public async Task CreateSession(Secret secret)
        {
            _log.Debug($"Attempting to elevated privilege session for secret {secret.Id}, {secret.Name}");

            // Get an elevated privilege secret if one is specified
            Secret elevatedPrivilegeSecret = null;
            // Guid.Empty means no elevated privilege secret is configured.
            // (In this model the elevated privilege secret is the one the secret's credentials name.)
            if (secret.Credentials is SecretServerCredentials elevatedPrivilegeCredentials)
            {
                _log.Debug($"Attempting to get elevated privilege session for secret id {elevatedPrivilegeCredentials.SecretId}");
                // The credentials name both the repository and the secret id, and GetSecret uses
                // them to pick the adapter that loads the secret.
                elevatedPrivilegeSecret = await GetSecret(elevatedPrivilegeCredentials.SecretRepositoryId, elevatedPrivilegeCredentials.SecretId);
            }

            // Use the session secret if no elevated privilege secret
            elevatedPrivilegeSecret = elevatedPrivilegeSecret ?? MapSecret(secret);

            // A null result from GetSecret has already been replaced by a copy here, so the
            // private overload always receives a non-null second argument. An unsupported secret
            // type throws in MapSecret before this line is reached.
            await CreateSession(secret, elevatedPrivilegeSecret);
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Either navigates to an existing session or opens a new one. Only a newly opened session
        /// is written into _sessions, keyed by secret.Id, which replaces any earlier entry.
        /// </summary>
        private async Task CreateSession(Secret secret, Secret elevatedPrivilegeSecret)
        {
            _log.Debug($"Activating secret terrerium");

            // When this setting is true, an existing entry is ignored and a fresh session is
            // opened and stored under the same key.
            var openIfAlreadyClosed = AppConfiguration.ClosePreviousSessionForEachConnection;

            // Reuse applies only when the setting is false and an entry already exists for this
            // secret id.
            if (_sessions.ContainsKey(secret.Id) && !openIfAlreadyClosed)
            {
                _log.Info($"Already started session for {secret.Name}");
                _sessions.TryGetValue(secret.Id, out var existing);
                // Navigates to the stored session's own id and falls back to the secret id if the
                // entry disappeared between the check and the lookup.
                await NavigateToSession(existing?.SessionId ?? secret.Id);
                
                // A reused session is still recorded as recent. The mapping runs on a pool thread
                // via Task.Run.
                _recentSecretProvider.CreateRecentSecret(await Task.Run(() => _mapper.Map<RecentSecret>(secret)));
                _log.Debug($"End creating session");

                return;
            }

            // Set busy state
            _log.Debug($"Starting loading ({secret.Name}).");
            // The wait state token returned here must be handed back to RestoreAppState to leave
            // the busy state.
            var waitState = await _appWaitStateManager.ActivateAppWaitState();

            // Load secret session view model; the busy state ends even when opening fails.
            ISessionViewModel viewModel;
            try
            {
                viewModel = await OpenSession(secret, secret.Id);
            }
            finally
            {
                // Runs even when OpenSession throws. The exception then propagates, and nothing is
                // added to _sessions.
                await _appWaitStateManager.RestoreAppState(waitState);
            }

            // A session launched through a secrets server already carries the connection and
            // credentials the server gave it, so only other secret sessions are updated here.
            if (viewModel is ISecretSessionViewModel secretSessionViewModel && !(secret is SecretServerSecret))
            {
                _log.Debug($"Updating secret session");
                // Mutates the passed secret object in place with the elevated privilege values
                // before it is assigned to the session.
                UpdateSecretSession(secretSessionViewModel.SecretSession, secret, elevatedPrivilegeSecret);
            }

            _log.Debug($"Navigating to view model {viewModel.GetType().FullName} for secret {secret.Name}");
            _log.Debug($"End status message for navigating to view model.");
            _log.Debug($"Secret session allocated.");
            // The update factory ignores the old value and always stores the new view model.
            _sessions.AddOrUpdate(secret.Id, viewModel, (s, model) => viewModel);

            // Add to recent secret collection: done by OpenSession (CreateSecretSession), with the
            // session's start time and without protocol handler secrets.

            // Log trace this telemetry
            _log.Trace($"Session connected for secret {secret.Name}");
            _log.Debug($"End creating session");
        }

        /// <summary>
        /// Fetches a secret by repository id and secret id through a freshly created repository
        /// adapter. The local storage and external default branches first throw ArgumentException
        /// when their configured id is null or empty; this check is only reached when sourceId
        /// equals that id. Otherwise all three branches perform the same fetch.
        /// </summary>
        private async Task<Secret> GetSecret(string sourceId, string secretId)
        {
            if (sourceId == AppSettings.LocalStorageSourceId)
            {
                if (string.IsNullOrEmpty(AppSettings.LocalStorageSourceId))
                {
                    throw new ArgumentException($"No local storage source id found on source. {AppSettings.LocalStorageName}");
                }

                return await (await _secretRepositoriesProvider.CreateRepositoryAdapter(sourceId)).GetSecret(secretId);
            }

            if (sourceId == AppSettings.ExternalDefaultSourceId)
            {
                if (string.IsNullOrEmpty(AppSettings.ExternalDefaultSourceId))
                {
                    throw new ArgumentException($"No external storage source id found on source. {AppSettings.ExternalDefaultStorageName}");
                }
                var externalSecret = await (await _secretRepositoriesProvider.CreateRepositoryAdapter(sourceId)).GetSecret(secretId);
                return externalSecret;
            }

            // Any other repository id goes straight to its adapter with no preliminary check.
            return await (await _secretRepositoriesProvider.CreateRepositoryAdapter(sourceId)).GetSecret(secretId);
        }

        /// <summary>
        /// Returns the host name of an RDP or SSH secret. Other types throw NotSupportedException,
        /// and an empty host throws InvalidOperationException.
        /// </summary>
        private string GetComputerName(Secret secret)
        {
            String computerName = null;

            switch (secret.Type)
            {
                case SecretType.RdpSecret:
                    var rdpSecret = secret as RdpSecret;
                    computerName = rdpSecret.ComputerName;
                    break;
                case SecretType.SshSecret:
                    var sshSecret = secret as SshSecret;
                    computerName = sshSecret.ComputerName;
                    break;
                default:
                    throw new NotSupportedException();

            }

            if (string.IsNullOrEmpty(computerName))
            {
                throw new InvalidOperationException(Resources.ErrorComputerIsEmpty);
            }

            return computerName;
        }

        /// <summary>
        /// Points the session at the target secret and overlays credentials from the elevated
        /// privilege secret. The exact fields copied depend on both secret types; any pairing
        /// outside RDP and SSH throws NotSupportedException.
        /// </summary>
        private void UpdateSecretSession(ISecretSession secretSession, Secret targetSecret, Secret elevatedPrivilegeSecret)
        {
            secretSession.Secret = targetSecret;
            // The session's computer name is taken from the target before any proxy override
            // below, so a later proxy rewrite of the target's ComputerName does not change this
            // value.
            secretSession.ComputerName = GetComputerName(targetSecret);

            switch (targetSecret.Type)
            {
                case SecretType.RdpSecret:
                    var targetRdpSecret = targetSecret as RdpSecret;
                    switch (elevatedPrivilegeSecret.Type)
                    {
                        case SecretType.RdpSecret:
                            var sourceRdpSecret = elevatedPrivilegeSecret as RdpSecret;
                            targetRdpSecret.UserName = sourceRdpSecret.UserName;
                            targetRdpSecret.Password = sourceRdpSecret.Password;
                            targetRdpSecret.Domain = sourceRdpSecret.Domain;
                            targetRdpSecret.UseSshProxy = sourceRdpSecret.UseSshProxy;
                            targetRdpSecret.SshProxyHost = sourceRdpSecret.SshProxyHost;
                            targetRdpSecret.SshProxyPassword = sourceRdpSecret.SshProxyPassword;
                            targetRdpSecret.SshProxyPort = sourceRdpSecret.SshProxyPort;
                            targetRdpSecret.SshProxyUserName = sourceRdpSecret.SshProxyUserName;
                            targetRdpSecret.SshPublicKeyFingerPrint = sourceRdpSecret.SshPublicKeyFingerPrint;
                            targetRdpSecret.IsRdpProxy = sourceRdpSecret.IsRdpProxy;
                            // Proxy mode is switched on when the target is not already a proxy,
                            // the two hosts differ and the source passes the eligibility check.
                            // For example, a source with host A whose user name and domain parse
                            // as GUIDs, targeting host B, turns the target into a proxy.
                            if ((!targetRdpSecret.IsRdpProxy && sourceRdpSecret.ComputerName != targetRdpSecret.ComputerName) && RdpProxyEligibilityCheck(sourceRdpSecret))
                            {
                                targetRdpSecret.IsRdpProxy = true;
                            }

                            // In proxy mode the connection goes to the source's host and port
                            // instead of the target's own.
                            if (targetRdpSecret.IsRdpProxy)
                            {
                                targetRdpSecret.ComputerName = sourceRdpSecret.ComputerName;
                                targetRdpSecret.Port = sourceRdpSecret.Port;
                            }

                            break;

                        // RDP from an SSH source takes only the user name and password; the proxy
                        // settings are left unchanged.
                        case SecretType.SshSecret:
                            var sourceSshSecret = elevatedPrivilegeSecret as SshSecret;
                            targetRdpSecret.UserName = sourceSshSecret.UserName;
                            targetRdpSecret.Password = sourceSshSecret.Password;
                            break;

                        default:
                            throw new NotSupportedException();
                    }

                    break;

                // An SSH target receives only the user name and password from an RDP source. From
                // an SSH source it also receives the key material and passphrase.
                case SecretType.SshSecret:
                    var sshSecret = targetSecret as SshSecret;
                    switch (elevatedPrivilegeSecret.Type)
                    {
                        case SecretType.RdpSecret:
                            var rdpSecret = elevatedPrivilegeSecret as RdpSecret;
                            sshSecret.UserName = rdpSecret.UserName;
                            sshSecret.Password = rdpSecret.Password;
                            break;

                        case SecretType.SshSecret:
                            var targetSecEsshSecret = elevatedPrivilegeSecret as SshSecret;
                            sshSecret.UserName = targetSecEsshSecret.UserName;
                            sshSecret.Password = targetSecEsshSecret.Password;
                            sshSecret.Passphrase = targetSecEsshSecret.Passphrase;
                            sshSecret.PrivateKeyBuffer = targetSecEsshSecret.PrivateKeyBuffer;
                            sshSecret.PrivateKeyFile = targetSecEsshSecret.PrivateKeyFile;
                            // Only an SSH proxy source redirects the target's host and port and
                            // marks it as a proxy. A non-proxy source leaves the target's host as
                            // it was.
                            if (targetSecEsshSecret.IsSshProxy)
                            {
                                sshSecret.ComputerName = targetSecEsshSecret.ComputerName;
                                sshSecret.Port = targetSecEsshSecret.Port;
                                sshSecret.IsSshProxy = true;
                            }

                            break;

                        default:
                            throw new NotSupportedException();
                    }

                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns false if the host, user name or domain is null or empty. Otherwise both the user
        /// name and the domain must parse as GUIDs, and the domain must contain no hyphen.
        /// </summary>
        private bool RdpProxyEligibilityCheck(RdpSecret rdpSecret)
        {
            if (string.IsNullOrEmpty(rdpSecret.ComputerName) || string.IsNullOrEmpty(rdpSecret.UserName) || string.IsNullOrEmpty(rdpSecret.Domain))
            {
                return false;
            }

            // Guid.TryParse also accepts the 32-digit form without hyphens. A domain written that
            // way passes, while the same GUID written in hyphenated form fails the Contains check.
            return Guid.TryParse(rdpSecret.UserName, out _) && Guid.TryParse(rdpSecret.Domain, out _) && !rdpSecret.Domain.Contains('-');
        }

        #endregion
        #region EventHandlers

        /// <summary>
        /// The message's contents are not read; every tracked session that is a local storage view
        /// model gets closed.
        /// </summary>
        private void OnRepositoryLocked(RepositoryLockedMessage msg)
        {
            _log.Debug($"Received message that repository has been locked");
            // The sessions are copied to a list first, so the loop does not depend on later
            // changes to _sessions.
            var localStorageSessions = _sessions.Values.OfType<ILocalStorageViewModel>().ToList();
            foreach (var localStorageSession in localStorageSessions)
            {
                _log.Debug($"Received message that repository has been locked > Unloading session");

                // The stored sessions are the view models themselves; closing one also closes its tab.
                var view = localStorageSession as ISessionViewModel;
                // The close is started without being awaited, so the handler returns at once and
                // any failure of the close is not observed here.
                _ = CloseSession(view.SessionId);
            }
        }

        /// <summary>
        /// Closes every local storage session whatever repository the message concerns. The list
        /// snapshot and the un-awaited close work as in OnRepositoryLocked.
        /// </summary>
        private void OnRepositoryDeletedMessage(RepositoryDeletedMessage msg)
        {
            _log.Debug($"{nameof(OnRepositoryDeletedMessage)}> Received is deleted message");
            var localStorageSessions = _sessions.Values.OfType<ILocalStorageViewModel>().ToList();
            foreach (var localStorageSession in localStorageSessions)
            {
                _log.Debug($"{nameof(OnRepositoryDeletedMessage)}> Found local storage session");
                var view = localStorageSession as ISessionViewModel;
                if (view != null && view is ILocalStorageViewModel localStorageViewModel)
                {
                    _log.Debug($"{nameof(OnRepositoryDeletedMessage)}> Close localStorageSession");
                    _ = CloseSession(view.SessionId);
                }
            }
        }

        /// <summary>
        /// Same behaviour as the deleted-repository handler, triggered when local storage is
        /// unloaded: each local storage session found in the snapshot is closed without being
        /// awaited.
        /// </summary>
        private void OnLocalStorageUnloadedMessage(LocalStorageUnloadedMessage message)
        {
            _log.Debug($"{nameof(OnLocalStorageUnloadedMessage)}> Received local storage is unloaded message");

            var localStorageSessions = _sessions.Values.OfType<ILocalStorageViewModel>().ToList();
            foreach (var localStorageSession in localStorageSessions)
            {
                _log.Debug($"{nameof(OnLocalStorageUnloadedMessage)}> Found local storage session");
                var view = localStorageSession as ISessionViewModel;
                if (view != null && view is ILocalStorageViewModel localStorageViewModel)
                {
                    _log.Debug($"{nameof(OnLocalStorageUnloadedMessage)}> Closing localStorageSession");
                    _ = CloseSession(view.SessionId);
                }
            }
        }
        #endregion
    }
}
