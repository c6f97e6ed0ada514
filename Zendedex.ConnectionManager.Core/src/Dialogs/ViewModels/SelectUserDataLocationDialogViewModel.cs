/*
 * Lets the user pick a new user data folder and choose whether to copy existing data, showing the
 * current folder from app settings beside it. Save ends the dialog with Result true plus the
 * chosen folder and copy flag. Cancel and closing the dialog both end it with Result false. Each
 * DataFolder change re-runs Save's enabled check.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Common.Interfaces;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SelectUserDataLocationDialogViewModel : DialogViewModelBase<DummyRequest, SelectApplicationModeResponse>
    {
        public SelectUserDataLocationDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager, IAppSettings appSettings) : base(navigationService, localization, appWaitStateManager)
        {

            CancelCommand = new MvxCommand(async () =>
            {
                await FinishDialog(new SelectApplicationModeResponse { Result = false });
            });

            // Read once at construction, so later changes to the setting are not shown here.
            CurrentDataFolder = appSettings.AppDataFolder;

            // Save is enabled only when _dataFolder holds non-whitespace text, so an entry of "
            // " keeps it disabled.
            SaveCommand = new  MvxCommand(async () =>
            {
                await FinishDialog(new SelectApplicationModeResponse { Result = true, DataFolder = DataFolder, Copy = Copy });
            }, () => !string.IsNullOrWhiteSpace(_dataFolder));
            
        }

        public IMvxCommand SaveCommand {  get; private set; }
        public IMvxCommand CancelCommand { get; private set; }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            // Makes bound controls re-query Save's enabled state after DataFolder changes.
            SaveCommand.RaiseCanExecuteChanged();
        }

        public string CurrentDataFolder { get; }


        private string _dataFolder;
        public string DataFolder {
            get => _dataFolder;
            set
            {
                _dataFolder = value;
                RaisePropertyChanged(() => DataFolder);
                // Re-runs Save's enabled check after each edit to the folder.
                UpdateCommands();
            }
        }

        private bool _copy;
        public bool Copy
        {
            get => _copy;
            set
            {
                _copy = value;
                // Copy does not affect whether Save is enabled, so there is no UpdateCommands
                // call.
                RaisePropertyChanged(() => Copy);
            }
        }

        protected override void CloseDialogAction()
        {
            // The returned task is not awaited, so this method returns before the dialog has
            // finished.
            var task = FinishDialog(new SelectApplicationModeResponse { Result = false });
        }
    }
}
