/*
 * Keeps a registry of open secret-group tabs keyed by group id and keeps them in step with
 * sessions. Opening a group names it, navigates to a new SSH group view model, records it with a
 * cancellation source, then bulk-opens its sessions. Session-connected and session-closed messages
 * from the messenger are routed to the owning group's view model. Moving a session between groups
 * first detaches it from its current group. Closing a group cancels any pending bulk open before
 * closing its tab.
 */
using A;
using AutoMapper;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Groups;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal sealed class SecretGroupManager: ISecretGroupManager
    {
        /// <summary>
        /// Both dictionaries share the group id as key, which is the GUID assigned when the group
        /// is opened.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISecretGroupViewModel> _groups = new ConcurrentDictionary<string, ISecretGroupViewModel>();
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _cancellationSources = new ConcurrentDictionary<string, CancellationTokenSource>();
        private readonly ISessionManager _sessionManager;
        private readonly IMapper _mapper;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxLog _log;
        /// <summary>
        /// The subscription tokens are held in fields because the MvvmCross messenger keeps
        /// subscriptions only while their token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _connectedToken;
        private readonly MvxSubscriptionToken _closedToken;
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxViewModelLoader _viewModelLoader;

        public SecretGroupManager(IMvxNavigationService navigationService, IMvxViewModelLoader viewModelLoader, IMvxMessenger messenger, ISessionManager sessionManager, IMvxLogProvider logProvider, IMapper mapper)
        {
            _navigationService = navigationService;
            _viewModelLoader = viewModelLoader;
            this._sessionManager = sessionManager;
            this._mapper = mapper;
            this._messenger = messenger;
            this._log = logProvider.GetLogFor<SecretGroupManager>();
            _connectedToken = messenger.SubscribeOnMainThread<SessionManagerSessionConnectedMessage>(OnSessionConnected);
            _closedToken = messenger.SubscribeOnMainThread<SessionManagerSessionClosedMessage>(OnSessionClosed);
        }

        /// <summary>
        /// Messages with no group id, or for a group not in the registry, are ignored.
        /// </summary>
        private async void OnSessionClosed(SessionManagerSessionClosedMessage message)
        {
            if (!string.IsNullOrEmpty(message.SecretGroupId) && _groups.TryGetValue(
                    message.SecretGroupId, out ISecretGroupViewModel groupViewModel))
            {
                await groupViewModel.RemoveSession(message.SessionId).ConfigureAwait(false);
            }
        }

        private async void OnSessionConnected(SessionManagerSessionConnectedMessage message)
        {
            if (!string.IsNullOrEmpty(message.SecretGroupId) && _groups.TryGetValue(message.SecretGroupId, out ISecretGroupViewModel groupViewModel))
            {
                await groupViewModel.AddSession(message.SessionId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Cancelling first stops an in-progress bulk open for this group before its view model is
        /// torn down; an unknown id does nothing.
        /// </summary>
        public async Task CloseGroup(string groupId)
        {
            if (_cancellationSources.TryRemove(groupId, out CancellationTokenSource cancellationSource))
            {
                cancellationSource.Cancel();
            }

            if (_groups.TryRemove(groupId, out ISecretGroupViewModel groupViewModel))
            {
                (groupViewModel as ITabViewModel).Close();
                await _navigationService.Close(groupViewModel as MvxViewModel, default(CancellationToken)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does nothing if the group is not registered or no session has this id.
        /// </summary>
        public async Task AddSessionToGroup(string groupId, string sessionId)
        {
            if (_groups.TryGetValue(groupId, out ISecretGroupViewModel groupViewModel))
            {
                ISessionViewModel session = _sessionManager.GetSessions()
                    .Where(s => s.SessionId == sessionId).FirstOrDefault();
                if (session != null)
                {
                    // Detaching from the previous group removes the session from that group's view
                    // model and clears its Group before the new group is assigned.
                    if (session.Group != null) await RemoveSessionFromGroup(sessionId);
                    session.Group = groupViewModel.Group;
                    await groupViewModel.AddSession(session.SessionId);
                }
            }
        }

        public async Task RemoveSessionFromGroup(string sessionId)
        {
            // If the session's group is not registered, Group is still cleared.
            ISessionViewModel session = _sessionManager.GetSessions().Where(s => s.SessionId == sessionId).FirstOrDefault();
            if (session != null)
            {
                if (session.Group != null && _groups.TryGetValue(session.Group.Id, out ISecretGroupViewModel groupViewModel))
                {
                    await groupViewModel.RemoveSession(session.SessionId);
                }
                session.Group = null;
            }
        }

        /// <summary>
        /// Copies a secret through the mapper.
        /// </summary>
        private Secret CopySecret(Secret secret)
        {
            return secret.CloneSecret(_mapper);
        }

        public async Task OpenSshGroup(System.Collections.Generic.IEnumerable<Secret> secrets, string name)
        {
            // Existing group names are collected so a unique name can be chosen.
            var groupNames = _groups.Select(l => l.Value.Group.Name).ToDictionary(n => n, n => n);
            // A caller-supplied name is tried as given; otherwise a default name is used with a
            // suffix added.
            var useIndexedGroupNames = name != null;
            name = name ?? c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(22861);
            var groupName = useIndexedGroupNames ? name : name + c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(22872);
            // While the candidate is taken, the loop formats the base name with an index starting
            // at 2, so a clash tries index 2, then 3, and so on.
            for (int index = 2; groupNames.ContainsKey(groupName); index++) groupName = string.Format(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(22877), name, index);
            // The group holds copies of the secrets and gets a fresh GUID as its id.
            SshSecretGroup group = new SshSecretGroup { Name = groupName, Id = Guid.NewGuid().ToString(), Secrets = secrets.Select(CopySecret).ToList() };
            CreateSshGroupRequest createGroupRequest = new CreateSshGroupRequest { Group = group };
            MvxViewModelInstanceRequest req = new MvxViewModelInstanceRequest(typeof(SshGroupViewModel));
            SshGroupViewModel groupViewModel = _viewModelLoader.LoadViewModel(req, null, null) as SshGroupViewModel;
            await _navigationService.Navigate(groupViewModel, createGroupRequest).ConfigureAwait(false);
            // The group is registered only after navigation completes.
            _groups[group.Id] = groupViewModel;
            // The source is stored before the bulk open starts so CloseGroup can cancel it.
            var cancellationTokenSource = _cancellationSources[group.Id] = new CancellationTokenSource();
            // The original secrets, not the group's copies, are passed to the bulk open.
            await _sessionManager.BulkOpenSessions(secrets, new BulkOpenContext()
            {
                Group = group,
                CancellationToken = cancellationTokenSource.Token
            }).ConfigureAwait(false);
        }
    }
}
