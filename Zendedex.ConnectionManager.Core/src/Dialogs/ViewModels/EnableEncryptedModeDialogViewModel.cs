/*
 * Asks the user to confirm turning on encrypted mode and reports the choice through FinishDialog
 * from DialogViewModelBase. OK finishes with true, while Cancel and the base class's close path
 * both finish with false. Help opens a fixed documentation page in the browser and leaves the
 * dialog open.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EnableEncryptedModeDialogViewModel : DialogViewModelBase<DummyRequest, bool>
    {
        private readonly IBrowserManager _browserManager;
        public IMvxCommand OkCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }
        public IMvxCommand HelpCommand { get; private set; }
        private const string EncryptedModeDocsLink = "https://help.example/cm/link/ConnectionManagerDocs?target=local-data-vault%2Findex.md";

        public EnableEncryptedModeDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager,
            IBrowserManager browserManager
        )
            : base(navigationService, localization, appWaitStateManager)
        {
            _browserManager = browserManager;
            OkCommand = new MvxCommand(OkCommandAction);
            CancelCommand = new MvxCommand(CancelCommandAction);
            HelpCommand = new MvxCommand(HelpCommandAction);
        }

        /// <summary>
        /// Any close other than the buttons counts as a cancel, so the caller gets false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommandAction();
        }

        /// <summary>
        /// Async void so it fits the Action that MvxCommand takes; nothing awaits it.
        /// </summary>
        private async void CancelCommandAction()
        {
            await FinishDialog(false);
        }

        private async void OkCommandAction()
        {
            await FinishDialog(true);
        }

        /// <summary>
        /// This does not finish the dialog, so the user can read the page and still choose OK or
        /// Cancel.
        /// </summary>
        private void HelpCommandAction()
        {
            _browserManager.OpenUrl(EncryptedModeDocsLink);
        }
    }

}
