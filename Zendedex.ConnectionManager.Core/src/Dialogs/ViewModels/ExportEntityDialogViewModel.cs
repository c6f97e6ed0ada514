/*
 * Collects an export path and a choice about exporting the password for the entity named in an
 * ExportEntityRequest. Prepare shows the entity name. Each change to ExportPath re-checks the
 * Export command, which is enabled only while the path has non-whitespace text. Export finishes
 * with a response that holds the path, the password flag and Result true. Cancel, or closing the
 * dialog any other way, finishes with Result false and sets neither the path nor the flag.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ExportEntityDialogViewModel : DialogViewModelBase<ExportEntityRequest, ExportEntityResponse>
    {
        private string _entityName;
        private bool _isExportPassword;
        private string _exportPath;

        /// <summary>
        /// Public setters, but the ExportPath setter calls ExportCommand, so it must stay non-null.
        /// </summary>
        public IMvxCommand CancelCommand { get; set; }
        public IMvxCommand ExportCommand { get; set; }
        public string EntityName
        {
            get
            {
                return _entityName;
            }
            set
            {
                _entityName = value;
                RaisePropertyChanged(nameof(EntityName));
            }
        }

        public bool IsExportPassword
        {
            get
            {
                return _isExportPassword;
            }
            set
            {
                _isExportPassword = value;
                RaisePropertyChanged(nameof(IsExportPassword));
            }
        }

        public string ExportPath
        {
            get
            {
                return _exportPath;
            }
            set
            {
                _exportPath = value;
                RaisePropertyChanged(nameof(ExportPath));
                // The Export command's enabled state depends on the path, so every change
                // re-evaluates it: for example, "   " disables the command and "out.json" enables
                // it.
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        public ExportEntityDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager
        )
            : base(navigationService, localization, appWaitStateManager)
        {
            CancelCommand = new MvxCommand(CancelCommandAction);
            // CanExportCommand is the predicate that decides when Export can run.
            ExportCommand = new MvxCommand(ExportCommandAction, CanExportCommand);
        }

        public override void Prepare(ExportEntityRequest request)
        {
            base.Prepare(request);

            // Set through the property so the view is notified.
            EntityName = request.EntityName;
        }

        protected override void CloseDialogAction()
        {
            CancelCommandAction();
        }

        private async void ExportCommandAction()
        {
            var response = new ExportEntityResponse
            {
                Path = ExportPath,
                IsExportPassword = IsExportPassword,
                Result = true
            };
            await FinishDialog(response);
        }

        /// <summary>
        /// Async void to match MvxCommand's Action; also used for closing the dialog.
        /// </summary>
        private async void CancelCommandAction()
        {
            var response = new ExportEntityResponse { Result = false };
            await FinishDialog(response);
        }

        private bool CanExportCommand()
        {
            // False for null, empty or whitespace-only paths.
            return !string.IsNullOrWhiteSpace(ExportPath);
        }
    }
}
