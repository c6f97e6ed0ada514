/*
 * Shows an error message and tag taken from an ErrorDialogRequest. Prepare copies both into
 * properties for the view, and OK or any other close finishes the dialog with true, so the caller
 * cannot tell an acknowledgment from a dismissal.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ErrorDialogViewModel : DialogViewModelBase<ErrorDialogRequest, bool>, ISessionDialogViewModel
    {
        public IMvxCommand OkCommand { get; private set; }
        /// <summary>
        /// Plain auto-properties raise no change notification, so values must be set in Prepare
        /// before the view binds.
        /// </summary>
        public string Message { get; set; }
        public string Tag { get; set; }

        public ErrorDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager
        )
            : base(navigationService, localization, appWaitStateManager)
        {
            OkCommand = new MvxCommand(OkCommandAction);
        }

        public override void Prepare(ErrorDialogRequest request)
        {
            base.Prepare(request);

            Message = request.Message;
            Tag = request.Tag;
        }

        /// <summary>
        /// Closing maps to OK, so the result is always true.
        /// </summary>
        protected override void CloseDialogAction()
        {
            OkCommandAction();
        }

        private async void OkCommandAction()
        {
            await FinishDialog(true);
        }
    }

}
