/*
 * Runs the main window: it tracks whether the app is locked, opens the master and detail views the
 * first time the window appears, and asks for confirmation before closing while sessions are
 * active. Messenger subscriptions delivered on the main thread change the locked flag or force an
 * exit. The view receives results through two interactions, one to close the window and one to
 * cancel the close. Accepting the About dialog goes through the same close path as the close
 * command. In interactive mode, unlocking the configuration starts on a background task once the
 * view has appeared.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Core.Messages;


namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed class MainViewModel : ViewModelBase<DummyRequest>
    {
        public readonly IMvxNavigationService navigationService;

        private IAppMenuSharedCommandManager _appCommands;
        private readonly IConfigurationManager _configurationManager;
        private readonly ISessionManager _sessionManager;
        private readonly IAppSettings _appSettings;
        private readonly IMvxMessenger _messenger;
        private bool _isAppInLockedMode;
        /// <summary>
        /// The tokens are kept in fields because MvvmCross messenger subscriptions are weak by
        /// default and last only while their token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _localStorageLoadedToken;
        private readonly MvxSubscriptionToken _signInCancealedToken;
        private readonly MvxSubscriptionToken _appLockInSilentModeToken;

        /// <summary>
        /// Makes the master and detail navigation in ViewAppearing happen on the first appearance
        /// only, not each time the view is shown again.
        /// </summary>
        private bool _isSoftwareVersionReadAlreadyDone = false;

        public MainViewModel(
            IMvxNavigationService navigationService,
            IConfigurationManager configurationManager,
            IAppMenuSharedCommandManager sharedCommands,
            ISessionManager sessionManager,
            IAppSettings appSettings,
            IMvxMessenger messenger)
        {
            this.navigationService = navigationService;
            SharedCommands = sharedCommands;
            _configurationManager = configurationManager;
            _sessionManager = sessionManager;
            _appSettings = appSettings;
            _messenger = messenger;

            AboutScreenCommand = new MvxCommand(AboutScreenCommandExecute);
            CloseWindowCommand = new MvxCommand<bool>(CloseWindowCommandExecute);

            CloseWindowInteraction = new MvxInteraction<CloseWindowRequest>();
            CancelCloseWindowInteraction = new MvxInteraction<CloseWindowRequest>();
            _localStorageLoadedToken = messenger.SubscribeOnMainThread<LocalStorageLoadedMessage>(LocalStorageLoaded);
            _signInCancealedToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SignInCanceled);
            _appLockInSilentModeToken = messenger.SubscribeOnMainThread<AppExitInSilentModeMessage>(AppExitInSilentMode);
            // The starting locked state comes from settings. After that, only the messenger
            // handlers below change it.
            IsAppInLockedMode = appSettings.IsAppInLockedMode;
        }

        public bool IsAppInLockedMode
        {
            get => _isAppInLockedMode;
            set
            {
                _isAppInLockedMode = value;
                RaisePropertyChanged(nameof(IsAppInLockedMode));
            }
        }

        public IAppMenuSharedCommandManager SharedCommands
        {
            get => _appCommands;
            set
            {
                _appCommands = value;
                RaisePropertyChanged(nameof(SharedCommands));
            }
        }

        public MvxCommand AboutScreenCommand { get; private set; }

        public MvxCommand<bool> CloseWindowCommand { get; private set; }

        public MvxInteraction<CloseWindowRequest> CloseWindowInteraction { get; private set; }

        public MvxInteraction<CloseWindowRequest> CancelCloseWindowInteraction { get; private set; }

        public override async void ViewAppearing()
        {
            if (!_isSoftwareVersionReadAlreadyDone)
            {
                // The master view is navigated to before the detail view, and each navigation is
                // awaited before the next starts.
                await navigationService.Navigate<MasterViewModel>();
                await navigationService.Navigate<DetailViewModel>();
                _isSoftwareVersionReadAlreadyDone = true;
            }
        }

        public  override void ViewAppeared()
        {
            var ltGlobalShortcutHandlerManager =MvvmCross.Mvx.IoCProvider.Resolve<IProtocolHandlerManager>();
            if (_appSettings.ApplicationMode == Common.Constants.ApplicationMode.Interactive)
            {
                // ViewAppeared does not await this, so the view finishes appearing while the
                // configuration unlocks on a thread-pool thread.
                Task.Run( UnlockAppConfiguration);
            }
        }

        /// <summary>
        /// True means the main window is closing and false means the app is locking. With no active
        /// sessions, no dialog is shown and the close interaction is raised at once.
        /// </summary>
        private async void CloseWindowCommandExecute(bool isClosingWindowCloseWindow)
        {
            var closeMainWindow = isClosingWindowCloseWindow;
            var isSessionRunning = _sessionManager.CheckActiveSessionsRunning();


            if (isSessionRunning)
            {
                var extAppRunning = _sessionManager.CheckExternalApplicationsRunning();

                // Selects one of four messages from two conditions: external applications running
                // or not, and close or lock. For example, external apps running with
                // closeMainWindow false gives LockConfirmationMessage.
                var request = new ConfirmationRequest(extAppRunning ? closeMainWindow ? MessageConstants.CloseConfirmationMessage : MessageConstants.LockConfirmationMessage : closeMainWindow ? MessageConstants.CloseAllSessionsConfirmationMessage : MessageConstants.LockAllSessionsConfirmationMessage);
                

                var isOkay = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(request);
                if (isOkay.ConfirmButtonSelected)
                {

                    // After confirmation, sessions are closed only for a main-window close. For a
                    // lock, sessions stay open and control falls through to raise the close
                    // interaction with IsMainWindow false.
                    if (closeMainWindow)
                    {
                        await _sessionManager.CloseAllSessions();
                    }
                }
                else
                {
                    // If the user declines, the view is told to cancel, and the early return keeps
                    // the close interaction from also being raised.
                    CancelCloseWindowInteraction.Raise(new CloseWindowRequest { IsMainWindow = isClosingWindowCloseWindow });
                    return;
                }

            }

            CloseWindowInteraction.Raise(new CloseWindowRequest { IsMainWindow = isClosingWindowCloseWindow });
        }

        private async void AboutScreenCommandExecute()
        {
            // A true result from the About dialog is treated as a main-window close, so the
            // session confirmation still applies.
            var result = await navigationService.Navigate<AboutDialogViewModel, string, bool>("");
            if (result)
            {
                CloseWindowCommandExecute(true);
            }
            
        }

        private void LocalStorageLoaded(LocalStorageLoadedMessage ltMessage)
        {
            IsAppInLockedMode = false;
        }

        private  void SignInCanceled(SigninCanceledMessage signInCanceledMessage)
        {
            IsAppInLockedMode = true;

        }


        /// <summary>
        /// Closes all sessions without any confirmation dialog, then raises a main-window close.
        /// </summary>
        private async void AppExitInSilentMode(AppExitInSilentModeMessage ltMessage)
        {
            await _sessionManager.CloseAllSessions();
            CloseWindowInteraction.Raise(new CloseWindowRequest { IsMainWindow = true });

        }

        private async Task UnlockAppConfiguration()
        {
            await _configurationManager.UnlockConfiguration();
        }


    }
}
