/*
 * Lets the user pick an application mode, a storage format and a data folder, then hands them back
 * through FinishDialog. The constructor takes its defaults from app settings, sets up three
 * commands and subscribes to sign-in cancel messages on the main thread. Next is enabled only
 * while the data folder holds non-whitespace text, and each DataFolder change re-checks that
 * through UpdateCommands. Every cancel path finishes with Result false; only Next returns the
 * chosen values with Result true.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SelectApplicationModeDialogViewModel : DialogViewModelBase<bool, SelectApplicationModeResponse>
    {
        private string _dataFolder;
        private readonly IAppSettings _appSettings;
        private DataFormatType _storageMode;
        private ApplicationMode _applicationMode;
        private readonly IBrowserManager _browserManager;
        /// <summary>
        /// Held as a field so the messenger subscription stays alive while this view model exists;
        /// MvvmCross subscriptions are weak by default.
        /// </summary>
        private readonly MvxSubscriptionToken _signinCanceledMessageToken;
        private const string HelpUrl = "https://help.example/cm/link/ConnectionManagerDocs?target=local-data-vault%2Findex.md";

        public SelectApplicationModeDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager,
            IBrowserManager browserManager,
            IAppSettings appSettings,
            IMvxMessenger messenger
            )
            : base(navigationService, localization, appWaitStateManager)
        {
            _appSettings = appSettings;
            _browserManager = browserManager;
            ApplicationMode = ApplicationMode.Ad;
            // Cancel is offered only when settings already hold a mode other than None.
            HasCancelButton = appSettings.ApplicationMode != ApplicationMode.None;
            _signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(OnSigninCanceled);

            // The predicate is read on each query, so a folder change only shows in the UI after
            // RaiseCanExecuteChanged.
            NextCommand = new MvxCommand(NextCommandAction, () => CanExecuteNextCommand);
            CancelCommand = new MvxCommand(CancelDialogAction);
            HelpCommand = new MvxCommand(HelpCommandAction);

            // Set through the property rather than the field so change notification and the Next
            // re-check both run; an empty AppDataFolder leaves Next disabled.
            DataFolder = appSettings.AppDataFolder;

        }

        public bool Advanced { get; private set; }

        public bool HasCancelButton { get; private set; }

        public IMvxCommand NextCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }
        public IMvxCommand HelpCommand { get; private set; }

        public override void Prepare(bool request)
        {
            base.Prepare();
            // Both conditions must hold: a true request with the settings flag off still gives
            // false.
            Advanced = _appSettings.UseAltSelectAppModeUi && request;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            // Makes bound controls query CanExecuteNextCommand again after the base refresh.
            NextCommand.RaiseCanExecuteChanged();
        }

        public ApplicationMode ApplicationMode
        {
            get => _applicationMode;
            set
            {
                _applicationMode = value;
                RaisePropertyChanged(nameof(ApplicationMode));
            }
        }

        public DataFormatType StorageMode
        {
            get => _storageMode;
            set
            {
                _storageMode = value;
                RaisePropertyChanged(nameof(StorageMode));
            }
        }

        public string DataFolder
        {
            get => _dataFolder;
            set
            {
                _dataFolder = value;
                RaisePropertyChanged(nameof(DataFolder));
                // Each folder edit can enable or disable Next.
                UpdateCommands();
            }
        }

        protected override void CloseDialogAction()
        {
            // Fire-and-forget and without confirmation, unlike the cancel command.
            _ = CancelDialogAsync();
        }

        private async void CancelDialogAction()
        {
            // When cancelling is allowed, the user must confirm; declining returns early and
            // leaves the dialog open.
            if (HasCancelButton)
            {
                //ask for confirmation...
                if (!(await navigationService
                    .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                        new ConfirmationRequest(Managers.Localization.Get("CancelOperation"))))
                ) return;
            }

            //execute cancel logic
            await FinishDialog(new SelectApplicationModeResponse { Result = false });
        }

        /// <summary>
        /// Ends the dialog at once with Result false, without asking for confirmation.
        /// </summary>
        private async void OnSigninCanceled(SigninCanceledMessage signinCanceledMessage)
        {
            //execute cancel logic
            await FinishDialog(new SelectApplicationModeResponse { Result = false });
        }

        private async Task CancelDialogAsync()
        {
            await FinishDialog(new SelectApplicationModeResponse { Result = false });
        }

        private async void NextCommandAction()
        {
            // Copies the current selections into the response at the moment Next runs.
            await FinishDialog(
                new SelectApplicationModeResponse
                    {
                        Result = true,
                        ApplicationMode = ApplicationMode,
                        StorageMode = StorageMode,
                        DataFolder = DataFolder
                    }
                );
        }

        private void HelpCommandAction()
        {
            _browserManager.OpenUrl(HelpUrl);
        }

        /// <summary>
        /// Whitespace-only text counts as empty, so a folder of "  " keeps Next disabled.
        /// </summary>
        private bool CanExecuteNextCommand => !String.IsNullOrWhiteSpace(_dataFolder);

    }
}
