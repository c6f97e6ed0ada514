/*
 * View model for a yes/no dialog about disabling encrypted mode, whose result is a bool. Prepare
 * copies the request's IsRequestedByUser flag; the OK, cancel and default commands end the dialog
 * through FinishDialog with true, false or that flag, and the help command opens a fixed address
 * through the browser manager.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class DisableEncryptedModeDialogViewModel : DialogViewModelBase<DisableEncryptedModeRequest, bool>
    {        
        const string _sslVpnDocsUrl = "https://help.example/cm/link/ConnectionManagerDocs?target=local-data-vault%2Findex.md";
        private readonly IBrowserManager _browserManager;
        private bool _isRequestedByUser;

        public DisableEncryptedModeDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager,
            IBrowserManager browserManager
        )
            : base(navigationService, localization, appWaitStateManager)
        {
            _browserManager = browserManager;
            // Commands are built once here, so view bindings can rely on them never changing after
            // construction.
            OkCommand = new MvxCommand(OnOk);
            CancelCommand = new MvxCommand(OnCancel);
            DefaultCommand = new MvxCommand(OnDefault);
            HelpCommand = new MvxCommand(OnHelp);
        }

        public IMvxCommand OkCommand { get; private set; }

        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand DefaultCommand { get; private set; }

        public IMvxCommand HelpCommand { get; private set; }               

        public bool IsRequestedByUser
        {
            get => _isRequestedByUser;
            set
            {
                _isRequestedByUser = value;
                // Raising the change notification lets bound views react when Prepare sets the
                // flag.
                RaisePropertyChanged(nameof(IsRequestedByUser));
            }
        }

        public override void Prepare(DisableEncryptedModeRequest request)
        {
            base.Prepare();
            IsRequestedByUser = request.IsRequestedByUser;
        }

        protected override void CloseDialogAction()
        {
            // Closing the dialog any other way is treated as cancel, so the result is false.
            OnCancel();
        }
               
        private async void OnOk()
        {
            await FinishDialog(true);
        }

        private async void OnCancel()
        {
            await FinishDialog(false);
        }

        private async void OnDefault()
        {
            // The default result follows the flag: a user-requested dialog (true) confirms, while
            // a dialog that was not requested (false) declines.
            await FinishDialog(IsRequestedByUser);
        }

        private void OnHelp()
        {
            _browserManager.OpenUrl(_sslVpnDocsUrl);
        }
    }
}
