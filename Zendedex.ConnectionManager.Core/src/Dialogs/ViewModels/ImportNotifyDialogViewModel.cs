/*
 * Dialog view model that reports the outcome of an import. Prepare copies the success and failure
 * counts and the two paths from the request. Both the OK command and any other way of closing the
 * dialog finish it with a true result.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ImportNotifyDialogViewModel : DialogViewModelBase<ImportNotifyDialogRequest, bool>
    {
        public ImportNotifyDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,IAppWaitStateManager appWaitStateManager) 
            : base(navigationService, localization,appWaitStateManager)
        {
            // The async lambda means Execute returns before FinishDialog completes; the dialog
            // result is always true.
            OkCommand = new MvxCommand(async () => await FinishDialog(true));
        }

        public int SuccessCount { get; set; }

        public int FailedCount { get; set; }

        public string PathToFailed { get; private set; }

        public string PathToDefaults { get; private set; }
        public IMvxCommand OkCommand { get; private set; }

        /// <summary>
        /// Fills the bindable values from the request, so they are in place before the view reads
        /// them.
        /// </summary>
        public override void Prepare(ImportNotifyDialogRequest request)
        {
            base.Prepare(request);
            PathToFailed = request.PathToFailed;
            PathToDefaults = request.PathToDefaults;
            SuccessCount = request.SuccessCount;
            FailedCount = request.FailedCount;
        }

        protected override void CloseDialogAction()
        {
            // Closing the dialog any other way is sent through OkCommand, so it also yields true
            // rather than a separate cancel result.
            OkCommand.Execute();
        }
    }
}
