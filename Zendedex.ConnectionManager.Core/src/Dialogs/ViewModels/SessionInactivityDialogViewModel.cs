/*
 * Shows a session-inactivity notice and finishes it once with a boolean: true from OK, false from
 * closing it or from no reply in time. Prepare sets Tag and Message and starts an auto-close
 * timer. The timer, the close action and OK all race on the shared _completed flag through
 * Interlocked.CompareExchange, so only the first to swap it from 0 to 1 calls FinishDialog.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SessionInactivityDialogViewModel : DialogViewModelBase<SessionInactivityDialogRequest, bool>, ISessionDialogViewModel
    {
        /// <summary>
        /// Cancelled by OK or by closing, so the pending auto-close delay ends early.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private Task _waitForCloseTask;

        public SessionInactivityDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager)
            : base(navigationService, localization, appWaitStateManager)
        {
            OkCommand = new MvxCommand(Ok);
        }

        public MvxCommand OkCommand { get; }

        public string Tag { get; set; }

        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                // Raises the change notification so a bound view shows the new text.
                this.RaisePropertyChanged(() => Message);
            }
        }

        //indicator when Dialog was completed. Used to check multi-clicking
        private int _completed = 0;

        public override void Prepare(SessionInactivityDialogRequest message)
        {
            base.Prepare(message);

            Tag = message.Tag;

            // Display message
            var messageText = TextSource.GetText(LocalizableMessageKeys.SessionInactivityDialogText);
            // The localized template gets the idle minutes as argument 0 and a second localized
            // text as argument 1.
            Message = string.Format(messageText, message.InactivityMinutes, TextSource.GetText(LocalizableMessageKeys.SessionTimeoutInSecondsText));

            // start timer to autoclose if user does not acknowledge
            _waitForCloseTask = WaitForClose(message.UserActionTimeoutMinutes);
        }

        private async Task WaitForClose(int minutes)
        {
            try
            {
                // Minutes become milliseconds, so 2 gives 120000 and 0 closes at once; cancelling
                // throws, which the catch below absorbs.
                await Task.Delay(minutes * 60 * 1000, _cancellationTokenSource.Token);
                // prevent multi-method call
                if (1 == Interlocked.CompareExchange(ref _completed, 1, 0)) return;

                // A timeout counts as not acknowledged, so the dialog finishes with false.
                await FinishDialog(false);
            }
            catch (OperationCanceledException)
            {
            }
        }

      #region ----------------------- DialogViewModel<DialogArgs>

        [Obfuscation(Exclude = true)]
        protected override async void CloseDialogAction()
        {
            // prevent multi-method call
            if (1 == Interlocked.CompareExchange(ref _completed, 1, 0)) return;

            // Stops the auto-close timer before finishing, and that timer's catch swallows the
            // cancellation.
            _cancellationTokenSource.Cancel();
            await FinishDialog(false);
        }

        #endregion ----------------------- DialogViewModel<DialogArgs>

        private async void Ok()
        {
            // prevent multi-method call
            if (1 == Interlocked.CompareExchange(ref _completed, 1, 0)) return;

            _cancellationTokenSource.Cancel();

            // Only the OK path finishes with true.
            await FinishDialog(true);
        }
    }
}
