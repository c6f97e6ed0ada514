/*
 * Base for MvvmCross dialog view models that take a typed request and close with a typed response.
 * Prepare stores the request. When the view appears, the app-wide wait state is turned off and the
 * returned scope is kept. FinishDialog closes the dialog with the response and then hands that
 * scope back to restore the wait state, so ViewAppearing must have finished first.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public abstract class DialogViewModelBase<TRequest, TResponse> : MvxViewModel<TRequest, TResponse>, ICloseDialog
    {
        /// <summary>
        /// Set by Prepare; stays at its default value until then.
        /// </summary>
        protected TRequest request;
        protected readonly IMvxNavigationService navigationService;
        protected readonly IAppWaitStateManager appWaitStateManager;
        protected readonly ILocalization localization;

        public IMvxCommand CloseDialogCommand { get; private set; }

        public MvxInteraction<UpdateCommandsRequest> UpdateCommandsInteraction { get; private set; }

        /// <summary>
        /// Null until the await in ViewAppearing completes; FinishDialog passes whatever value it
        /// holds to RestoreAppState.
        /// </summary>
        private IWaitStateScope waitStateScope;

        public MvvmCross.Localization.IMvxLanguageBinder TextSource { get; private set; }

        protected abstract void CloseDialogAction();

        public DialogViewModelBase(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager)
        {
            this.navigationService = navigationService;
            this.appWaitStateManager = appWaitStateManager;
            this.localization = localization;

            // Looked up by the runtime type, so each concrete dialog gets its own texts rather
            // than the base class's.
            TextSource = localization.GetTextSource(GetType());

            CloseDialogCommand = new MvxCommand(CloseDialogAction);

            UpdateCommandsInteraction = new MvxInteraction<UpdateCommandsRequest>();
        }

        public override void Prepare(TRequest request)
        {
            this.request = request;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or observe its exceptions, and
        /// base.ViewAppearing runs only after the wait state is turned off.
        /// </summary>
        public async override void ViewAppearing()
        {
            waitStateScope = await appWaitStateManager.DeactivateAppWaitState();

            base.ViewAppearing();
        }

        protected virtual void UpdateCommands()
        {
            // Asks the bound view to re-query whether the dialog's commands can execute.
            UpdateCommandsInteraction.Raise(new UpdateCommandsRequest());
        }

        protected virtual async Task FinishDialog(TResponse response)
        {
            // The dialog is closed before the wait state is restored; ConfigureAwait(false) means
            // the restore may run off the UI thread.
            await navigationService.Close<TResponse>(this, response).ConfigureAwait(false);

            await appWaitStateManager.RestoreAppState(waitStateScope).ConfigureAwait(false);
        }
    }
}
