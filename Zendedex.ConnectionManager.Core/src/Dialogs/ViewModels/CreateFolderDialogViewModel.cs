/*
 * A dialog that names a new folder and returns it to the caller through FinishDialog. Prepare
 * stores the request's folder and target path. Every property change re-evaluates whether Confirm
 * may run. Confirm forces validation, and only a clean result writes the name and credentials into
 * the folder and finishes with Result true. Cancel and closing the dialog both finish with Result
 * false.
 */
using MvvmCross.Commands;
using FluentValidation.Results;
using MvvmCross.Navigation;
using System.ComponentModel;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Localization;
using Autofac.Features.OwnedInstances;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Validation.Rules;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CreateFolderDialogViewModel :
        RepositoryEntityDialogViewModel<CreateFolderRequest, FolderDialogResponse>
    {
        #region Fields

        /// <summary>
        /// Comes from the request in Prepare and is changed in place by ValidateModel and Confirm,
        /// so Prepare must run before either.
        /// </summary>
        private SecretFolder _folder;
        private readonly IFolderIsUnequalValidator _folderIsUnequalValidator;

        public CreateFolderDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IValidation validation, Owned<IFolderIsUnequalValidator> folderIsUnequalValidator,
            IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings)
            : base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
        {
            _folderIsUnequalValidator = folderIsUnequalValidator.Value;

            // CanConfirm decides whether the command can execute; UpdateCommands re-raises that
            // check.
            ConfirmCommand = new MvxCommand(Confirm, CanConfirm);
            CancelCommand = new MvxCommand(CancelAction);
        }

        public IMvxCommand ConfirmCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _targetRepositoryPath;

        public string TargetPath
        {
            get => _targetRepositoryPath;
            set
            {
                _targetRepositoryPath = value;
                RaisePropertyChanged(() => TargetPath);
            }
        }

        public override void Prepare(CreateFolderRequest request)
        {
            base.Prepare(request);
            _folder = request.Folder;
            TargetPath = request.TargetPath;
        }

        private bool CanConfirm()
        {
            // An empty or null Name disables Confirm even when the base class's credential check
            // passes.
            return !string.IsNullOrEmpty(Name) && CanSaveCredentials();
        }

        private async void CancelAction()
        {
            await FinishDialog(new FolderDialogResponse { Result = false });
        }

        private async void Confirm()
        {
            // If validation leaves errors in HasErrors, the dialog stays open and the folder's
            // credentials are not set.
            ForseValidation();
            if (HasErrors)
                return;

            _folder.Name = Name;
            _folder.Credentials = GetCredentials();

            await FinishDialog(new FolderDialogResponse { Result = true, Folder = _folder });
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            // Name is copied into the folder before validating because the validators inspect the
            // folder object. This means the folder's name changes even if validation fails or the
            // dialog is later cancelled.
            _folder.Name = Name;
            var result = validation.Validate(_folder);
            // The duplicate check runs only after the general rules pass and is awaited
            // synchronously through Result. A failure replaces the whole result with one error on
            // Name, using the localized "FolderExistErrorMsg" text.
            if (result.IsValid && !_folderIsUnequalValidator.Validate(_folder, true).Result)
            {
                var filterField = new List<ValidationFailure>
                {
                    new ValidationFailure(nameof(Name),TextSource.GetText("FolderExistErrorMsg"))
                };
                result = new ValidationResult(filterField);
            }

            return result;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            ConfirmCommand.RaiseCanExecuteChanged();
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Any property change, Name included, refreshes Confirm's enabled state. Returning
            // NotIntercepted lets the change notification still reach bindings.
            UpdateCommands();

            return MvxInpcInterceptionResult.NotIntercepted;
        }

        protected override void CloseDialogAction()
        {
            // Closing the dialog by other means is handled as a cancel, so callers receive Result
            // false.
            CancelAction();
        }

        #endregion Methods
    }
}
