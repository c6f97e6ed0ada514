/*
 * Backs a notification dialog with up to three buttons, each of which ends the dialog with a
 * response flagging which button was chosen. Prepare turns the request's text keys into localized
 * strings and, when an argument is given, fills them in as format strings. A messenger
 * subscription made in the constructor treats a sign-in cancellation message like a press of the
 * cancel button. FinishDialog drops that subscription before handing the response to the base
 * class, and the close action is also routed through the cancel command.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using System.Diagnostics;


namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class NotifyDialogViewModel : DialogViewModelBase<NotificationRequest, NotificationResponse>, ISessionDialogViewModel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _tag;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _info;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _title;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _message;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _cancelButtonName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _confirmButtonName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _alternateButtonName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IMvxCommand _cancelCommand;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IMvxCommand _confirmCommand;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IMvxCommand _alternateCommand;
        /// <summary>
        /// Kept so FinishDialog can unsubscribe the sign-in cancellation handler once the dialog
        /// ends.
        /// </summary>
        private readonly MvxSubscriptionToken _signInCanceledToken;
        private readonly IMvxMessenger _messenger;

        public NotifyDialogViewModel(IMvxNavigationService navigationService,
                                     ILocalization localization,
                                     IMvxMessenger messenger,
                                     IAppWaitStateManager appWaitStateManager)
                                     : base(navigationService, localization, appWaitStateManager)
        {

            // Each command finishes the dialog with a response that sets exactly one of the three
            // button flags.
            CancelCommand = new MvxCommand(async () => await FinishDialog(new NotificationResponse { CancelButtonSelected = true }));
            ConfirmCommand = new MvxCommand(async () => await FinishDialog(new NotificationResponse { ConfirmButtonSelected = true }));
            AlternateCommand = new MvxCommand(async () => await FinishDialog(new NotificationResponse { AlternateButtonSelected = true }));
            _messenger = messenger;
            // The handler runs on the main thread because it drives the same command a button
            // press would.
            _signInCanceledToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>((cancel) =>
            {
                CancelCommand?.Execute(null);
            });
        }

        public string Tag
        {
            get => _tag;
            set => _tag = value;
        }

        public string Info
        {
            get => _info;
            set => _info = value;
        }

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        public string CancelButtonName
        {
            get => _cancelButtonName;
            set => _cancelButtonName = value;
        }

        public string ConfirmButtonName
        {
            get => _confirmButtonName;
            set => _confirmButtonName = value;
        }

        public string AlternateButtonName
        {
            get => _alternateButtonName;
            set => _alternateButtonName = value;
        }

        public IMvxCommand CancelCommand
        {
            get => _cancelCommand;
            private set => _cancelCommand = value;
        }

        public IMvxCommand ConfirmCommand
        {
            get => _confirmCommand;
            private set => _confirmCommand = value;
        }

        public IMvxCommand AlternateCommand
        {
            get => _alternateCommand;
            private set => _alternateCommand = value;
        }

        /// <summary>
        /// Title and ConfirmButtonName are looked up unconditionally. The optional texts are
        /// assigned only when the request supplies them, so otherwise they keep their current
        /// values.
        /// </summary>
        public override void Prepare(NotificationRequest request)
        {
            base.Prepare(request);

            Title = TextSource.GetText(request.Title);

            if (request.Message != null)
                Message = TextSource.GetText(request.Message);

            if (request.Info != null)
                Info = TextSource.GetText(request.Info);

            Tag = request.Tag;

            // Formatting happens only when Argument is non-null, and AnotherArgument is passed
            // along with it. For example, the title "Connect to {0} as {1}" with "srv" and "bob"
            // becomes "Connect to srv as bob". Info is not formatted.
            if (request.Argument != null)
            {
                Title = string.Format(Title, request.Argument, request.AnotherArgument);

                // Message may have been left unset above, so it is formatted only if present.
                if (Message != null)
                    Message = string.Format(Message, request.Argument, request.AnotherArgument);
            }

            ConfirmButtonName = TextSource.GetText(request.ConfirmButtonName);

            if (request.CancelButtonName != null)
                CancelButtonName = TextSource.GetText(request.CancelButtonName);
          

            if (request.AlternateButtonName != null)
                AlternateButtonName = TextSource.GetText(request.AlternateButtonName);
        }

        /// <summary>
        /// The subscription is removed first, so a sign-in cancellation arriving later does not run
        /// CancelCommand again for a dialog that has already finished.
        /// </summary>
        protected override async Task FinishDialog(NotificationResponse response)
        {
            _messenger.Unsubscribe<SigninCanceledMessage>(_signInCanceledToken);
            await base.FinishDialog(response);
        }

        /// <summary>
        /// Closing is treated as cancelling, so it produces a response with CancelButtonSelected
        /// set and goes through the unsubscribe in FinishDialog.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommand?.Execute(null);
        }

    }
}
