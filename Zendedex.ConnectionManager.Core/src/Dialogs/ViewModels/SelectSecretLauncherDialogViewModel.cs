/*
 * Backs a dialog that asks which launcher to open a secret with. Prepare copies the request's
 * launchers into an observable collection, preselects the first one and sets ShowCheckbox from the
 * request's IsBulkOpen flag. LaunchCommand then finishes the dialog with the chosen launcher and
 * the UseLauncherForOtherSecrets value. CancelCommand, or closing the dialog, finishes it with
 * Result false.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SelectSecretLauncherDialogViewModel : 
        DialogViewModelBase<SelectSecretLauncherRequest, SelectSecretLauncherResponse>
    {
        public IMvxCommand CancelCommand { get; set; }
        public IMvxCommand LaunchCommand { get; set; }

        public SelectSecretLauncherDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager) 
            : base(navigationService, localization, appWaitStateManager)
        {
            CancelCommand = new MvxCommand(CancelClicked);
            LaunchCommand = new MvxCommand(ConfirmClicked);
        }

        public override void Prepare(SelectSecretLauncherRequest request)
        {
            base.Prepare(request);
            Launchers = new MvxObservableCollection<SecretLauncher>(request.Launchers);
            // FirstOrDefault leaves SelectedLauncher null when the request has no launchers, and
            // ConfirmClicked would then send that null as the response's Launcher.
            SelectedLauncher = Launchers.FirstOrDefault();
            SecretName = request.SecretName;
            ShowCheckbox = request.IsBulkOpen;
        }

        public MvxObservableCollection<SecretLauncher> Launchers { get; set; }

        private SecretLauncher _selectedLauncher;
        public SecretLauncher SelectedLauncher
        {
            get => _selectedLauncher;
            set
            {
                _selectedLauncher = value;
                RaisePropertyChanged(nameof(SelectedLauncher));
            }
        }

        private string _secretName;
        public string SecretName
        {
            get { return _secretName; }
            set
            {
                _secretName = value;
                RaisePropertyChanged(nameof(SecretName));
            }
        }

        private bool _showCheckbox;
        public bool ShowCheckbox
        {
            get { return _showCheckbox; }
            set 
            { 
                _showCheckbox = value;
                RaisePropertyChanged(nameof(ShowCheckbox));
            }
        }

        /// <summary>
        /// Prepare does not assign this flag, so it starts false on a new instance and otherwise
        /// keeps whatever value was set on this instance before.
        /// </summary>
        private bool _useLauncherForOtherSecrets;
        public bool UseLauncherForOtherSecrets
        {
            get { return _useLauncherForOtherSecrets; }
            set
            {
                _useLauncherForOtherSecrets = value;
                RaisePropertyChanged(nameof(UseLauncherForOtherSecrets));
            }
        }

        protected override void CloseDialogAction()
        {
            CancelClicked();
        }

        /// <summary>
        /// Declared async void so it fits the Action that MvxCommand and CloseDialogAction call, so
        /// the caller does not wait for FinishDialog to complete.
        /// </summary>
        private async void CancelClicked()
        {
            await FinishDialog(new SelectSecretLauncherResponse() { Result = false });
        }

        /// <summary>
        /// Reads SelectedLauncher and UseLauncherForOtherSecrets when the command runs, so the
        /// response carries whatever the view last set on them.
        /// </summary>
        private async void ConfirmClicked()
        {
            await FinishDialog(new SelectSecretLauncherResponse()
            {
                Result = true,
                Launcher = SelectedLauncher,
                UseLauncherForOtherSecrets = UseLauncherForOtherSecrets
            });
        }
    }
}
