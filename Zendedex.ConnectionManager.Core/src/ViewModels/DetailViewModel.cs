/*
 * Detail-screen view model that passes tab actions to the screenshot-client and secret-group
 * managers and sends the user to ActiveSessionsViewModel in two cases: when a
 * SigninCanceledMessage arrives, handled on the main thread, and when the view appears while the
 * app settings report locked mode. It keeps no tab state; each tab call forwards the tab's Tag,
 * and its WindowId where needed.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed class DetailViewModel : ViewModelBase<DummyRequest>
    {
        private readonly IMvxMessenger _messenger;
        private readonly IAppSettings _appSettings;
        private readonly ISecretGroupManager _secretGroupManager;
        private readonly IMvxNavigationService _navigationService;
        private readonly IScreenshotsClientsManager _screenshotsManager;
        /// <summary>
        /// Held in a field because MvvmCross messenger subscriptions stay active only while their
        /// token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _signinCanceledToken;
        private bool _isFirstAppear = true;

        public DetailViewModel(
            IMvxNavigationService navigationService,
            IScreenshotsClientsManager screenshotsManager,
            ISecretGroupManager secretGroupManager,
            IMvxMessenger messenger,
            IAppSettings appSettings)
        {
            _messenger = messenger;
            _appSettings = appSettings;
            _navigationService = navigationService;
            _screenshotsManager = screenshotsManager;
            _secretGroupManager = secretGroupManager;

            _signinCanceledToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(async _ =>
            {
                await _navigationService.Navigate<ActiveSessionsViewModel>();
            });
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// The flag is cleared only after a locked-mode redirect, so if the first appearance is
        /// unlocked, a later appearance can still redirect.
        /// </summary>
        public override async void ViewAppeared()
        {
            if (_isFirstAppear && _appSettings.IsAppInLockedMode)
            {
                await _navigationService.Navigate<ActiveSessionsViewModel>();
                _isFirstAppear = false;
            }
        }

        public void SelectTabInWindow(ITabViewModel tab)
        {
            _screenshotsManager.SetClient(tab.Tag, tab.WindowId);
        }

        public void EnableClientsForWindow(string windowId, bool vis)
        {
            _screenshotsManager.EnableClientsForWindow(windowId, vis);
        }

        public void AddSessionToGroup(ITabViewModel tab, string groupId)
        {
            // The manager's return value is discarded, so this method neither waits on it nor
            // inspects it.
            _ = _secretGroupManager.AddSessionToGroup(groupId, tab.Tag);
        }

        public void RemoveSessionFromGroup(ITabViewModel tab)
        {
            _ = _secretGroupManager.RemoveSessionFromGroup(tab.Tag);
        }
    }
}
