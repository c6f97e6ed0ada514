/*
 * Runs the backup step for local connections. It holds three choices: the backup file, whether to
 * export passwords, and whether to continue without a backup. When Next runs, it returns these in
 * a response with Result true. Next is enabled only when continuing without a backup or when a
 * non-blank file path is set, and the setters of both values re-check that rule. Cancel and
 * closing the dialog both finish with Result false.
 */
using System;
using System.IO;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Common.Interfaces;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class BackupLocalConnectionsDialogViewModel : DialogViewModelBase<DummyRequest,BackupLocalConnectionsResponse>
    {
        private string _backupFile;
        private bool _isExportPassword;
        private bool _continueWithoutBackup;

        public BackupLocalConnectionsDialogViewModel(IMvxNavigationService service, ILocalization localization, IAppWaitStateManager appWaitStateManager, IAppSettings appSettings)
            : base(service, localization, appWaitStateManager)
        {
            CancelCommand = new MvxCommand(Cancel);
            // The response copies the fields as they are at the moment Next runs, and FinishDialog
            // is awaited inside the async lambda.
            NextCommand = new MvxCommand(async ()=> {

                await FinishDialog(new BackupLocalConnectionsResponse()
                {
                    ContinueWithoutBackup = _continueWithoutBackup,
                    IsExportPassword = _isExportPassword,
                    BackupFile = _backupFile,
                    Result = true
                });

            }, ()=> _continueWithoutBackup || !string.IsNullOrWhiteSpace(BackupFile));

            // This line must come after NextCommand is created, because the BackupFile setter
            // calls UpdateCommands, which raises NextCommand's can-execute change. The default
            // path is the app data folder joined with the localized product name plus ".json", so
            // Next starts enabled.
            BackupFile = Path.Combine(appSettings.AppDataFolder, TextSource.GetText(L.ProductName) + ".json");
        }

        public IMvxCommand NextCommand { get; set; }
       
        public IMvxCommand CancelCommand { get; set; }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            NextCommand.RaiseCanExecuteChanged();
        }

        public string BackupFile
        {
            get => _backupFile;
            set
            {
                _backupFile = value;
                RaisePropertyChanged(()=>BackupFile);
                UpdateCommands();
            }
        }

        public bool IsExportPassword
        {
            get => _isExportPassword;
            set
            {
                // UpdateCommands is not called here because the password choice has no effect on
                // whether Next can run.
                _isExportPassword = value;
                RaisePropertyChanged(() => IsExportPassword);
            }
        }

        public bool ContinueWithoutBackup
        {
            get => _continueWithoutBackup;
            set
            {
                _continueWithoutBackup = value;
                RaisePropertyChanged(() => ContinueWithoutBackup);
                UpdateCommands();
            }
        }

        private async void Cancel()
        {
            await FinishDialog(new BackupLocalConnectionsResponse { Result = false });
        }

        /// <summary>
        /// Closing the dialog goes through Cancel, so it also finishes with Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            Cancel();
        }
    }
}
