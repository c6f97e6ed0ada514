/*
 * Backs the about dialog, which takes a string message and returns a bool result. The exit command
 * and the base class's close action both end in FinishDialog, and the close action always reports
 * false.
 */
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using MvvmCross.Navigation;
using MvvmCross.Commands;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class AboutDialogViewModel : DialogViewModelBase<string, bool>
    {
        public AboutDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager) 
        {
            ExitCommand = new MvxCommand<bool>(CloseDialog);          
        }

        /// <summary>
        /// Looked up under the key "Title" in this view model's own text source.
        /// </summary>
        public string Title => TextSource.GetText("Title");
        public IMvxCommand ExitCommand { get; private set; }

        public override void Prepare(string message)
        {
            base.Prepare(message);
        }

        protected override void CloseDialogAction()
        {
            CloseDialog(false);
        }

        /// <summary>
        /// Async void lets it serve as the command's Action, so the command returns before
        /// FinishDialog completes.
        /// </summary>
        private async void CloseDialog(bool result)
        {            
            await FinishDialog(result);            
        }
    }
}
