/*
 * Dialog view model that builds a list of RDP file paths to import. AddFilesCommand and
 * RemoveCommand edit the observable list. FinishCommand returns a copy of the list with Result
 * true. CancelCommand returns a response with no properties set. Each list edit, and each property
 * change, refreshes which commands can run.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ImportRdpDialogViewModel : DialogViewModelBase<DummyRequest, ImportRdpResponse>
    {

        #region fields

        /// <summary>
        /// AddFiles checks for duplicates against this field but adds through the property; both
        /// refer to the same collection.
        /// </summary>
        private MvxObservableCollection<string> _rdpFiles = new MvxObservableCollection<string>();

        #endregion

        #region constructor
        public ImportRdpDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, 
            IAppWaitStateManager appWaitStateManager) 
            : base(navigationService, localization,appWaitStateManager)
        {
            // ToList takes a snapshot, so later edits to the list don't change the response; the
            // can-execute check keeps Finish disabled while the list is empty.
            FinishCommand = new MvxCommand(async () => await FinishDialog(new ImportRdpResponse
            {
                Result = true,
                RdpFiles = new RdpFiles { Files = RdpFiles.ToList() }
            }), () => RdpFiles.Count > 0);
            AddFilesCommand = new MvxCommand<List<string>>(AddFiles);
            RemoveCommand = new MvxCommand<string>(Remove);
            CancelCommand = new MvxCommand(async () => await FinishDialog(new ImportRdpResponse()));
        }

        #endregion

        #region public properties
        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand FinishCommand { get; private set; }

        public IMvxCommand<List<string>> AddFilesCommand { get; private set; }

        public IMvxCommand<string> RemoveCommand { get; private set; }

        public MvxObservableCollection<string> RdpFiles
        {
            get => _rdpFiles;
            // Replacing the collection raises PropertyChanged, and the interceptor below then
            // refreshes the commands.
            set
            {
                _rdpFiles = value;
                RaisePropertyChanged(() => RdpFiles);
            }
        }
        #endregion

        #region public methods

        public override void Prepare(DummyRequest request)
        {
            base.Prepare(request);
        }

        #endregion

        #region private methods

        private void AddFiles(List<string> value)
        {
            // Null or empty paths and paths already listed are skipped, so ["a", "a", ""] adds
            // only "a".
            value.ForEach(rdp =>
            {
                if (!string.IsNullOrEmpty(rdp) && !_rdpFiles.Contains(rdp))
                {
                    RdpFiles.Add(rdp);
                    UpdateCommands();
                }
            });
        }

        /// <summary>
        /// Removing a path that isn't listed leaves the list unchanged, but the commands are still
        /// refreshed.
        /// </summary>
        private void Remove(string file)
        {
            RdpFiles.Remove(file);
            UpdateCommands();
        }
        #endregion

        #region overrides

        protected override void CloseDialogAction()
        {
            // Closing the dialog without a button counts as cancel.
            CancelCommand.Execute();
        }


        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            FinishCommand.RaiseCanExecuteChanged();
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(
            System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            // Changes to items in the collection don't raise this event, which is why AddFiles and
            // Remove call UpdateCommands themselves; NotIntercepted lets the event still be
            // raised.
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
        #endregion
    }
}
