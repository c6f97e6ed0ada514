/*
 * Shows the local drives and lets the user tick which ones to share, then returns the choice as a
 * LocalDrivesResponse. Prepare seeds the selection from the request, and a null list there stands
 * for every drive. Setting Drives afterwards narrows that selection to the drives that are
 * actually present. Toggling edits SharedDrives in place, and Finish or Cancel close the dialog
 * through FinishDialog; a close from navigation counts as Cancel.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// Capture details required for shared drives
    /// </summary>
    public class LocalDrivesDialogViewModel : DialogViewModelBase<LocalDrivesRequest, LocalDrivesResponse>
    {
        private List<string> _drives;
        /// <summary>
        /// Null means every drive is shared. Prepare sets this field directly, so no change
        /// notification is raised at that point.
        /// </summary>
        private MvxObservableCollection<string> _sharedDrives;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="localization"></param>
        /// <param name="appWaitStateManager"></param>
        public LocalDrivesDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager)
        {
            CheckCommand = new MvxCommand<string>(DriveToggleCommand);
            CancelCommand = new MvxCommand(CancelCommandExecute);
            FinishCommand = new MvxCommand(FinishCommandExecute);
        }

        /// <summary>
        /// Cancel drives
        /// </summary>
        public IMvxCommand CancelCommand { get; private set; }

        /// <summary>
        /// Finish selection
        /// </summary>
        public IMvxCommand FinishCommand { get; private set; }

        /// <summary>
        /// Check a drive to share
        /// </summary>
        public IMvxCommand<string> CheckCommand { get; private set; }

        /// <summary>
        /// Local drives visible on local pc
        /// </summary>
        public List<string> Drives
        {
            get => _drives;
            set
            {
                _drives = value;
                // With no selection held yet, every drive starts selected; otherwise drives that
                // are not present drop out. Example: a selection of {C:, Z:} with Drives [C:, D:]
                // gives {C:}. Prepare must run before this setter, or all drives start selected.
                SharedDrives = new MvxObservableCollection<string>(_drives.Where(d => _sharedDrives == null || _sharedDrives.Contains(d)));
            }
        }

        /// <summary>
        /// Drives being shared at the moment
        /// </summary>
        public MvxObservableCollection<string> SharedDrives
        {
            get => _sharedDrives;
            set
            {
                _sharedDrives = value;
                RaisePropertyChanged(() => SharedDrives);
            }
        }

        /// <summary>
        /// Prepare the request to capture the request members 
        /// </summary>
        /// <param name="request"></param>
        public override void Prepare(LocalDrivesRequest request)
        {
            base.Prepare(request);
            // Sharing with no list maps to null, which the Drives setter reads as all drives. Not
            // sharing gives an empty selection.
            _sharedDrives = request.ShareDrives ? request.Drives != null ? new MvxObservableCollection<string>(request.Drives) : null : new MvxObservableCollection<string>();
        }

        private async void CancelCommandExecute()
        {
            // The response is built without setting Result, unlike Finish.
            await FinishDialog(new LocalDrivesResponse());
        }

        private async void FinishCommandExecute()
        {
            // Example: with 3 drives, selecting 3 or selecting 0 both give a null Drives list, and
            // ShareDrives tells the two cases apart. Selecting 2 returns those 2 drives.
            bool all = SharedDrives.Count == _drives.Count || SharedDrives.Count == 0;

            await FinishDialog(new LocalDrivesResponse
            {
                Result = true,
                ShareDrives = SharedDrives.Count > 0,
                Drives = all ? null : SharedDrives.ToList()
            });
        }

        private void DriveToggleCommand(string drive)
        {
            // The collection is edited in place, so no SharedDrives property change fires. That is
            // why the commands are refreshed explicitly afterwards.
            if (SharedDrives.Contains(drive))
            {
                SharedDrives.Remove(drive);
            }
            else
            {
                SharedDrives.Add(drive);
            }
            UpdateCommands();
        }

        /// <summary>
        /// Close dialog from navigation
        /// </summary>
        protected override void CloseDialogAction()
        {
           // A close through navigation is handled the same way as Cancel.
           CancelCommandExecute();
        }

        /// <summary>
        /// Update commands
        /// </summary>
        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            FinishCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Intercept observable property changes to update commands
        /// </summary>
        /// <param name="changedArgs"></param>
        /// <returns></returns>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            // Every property change refreshes command state, and the notification is still passed
            // on.
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
