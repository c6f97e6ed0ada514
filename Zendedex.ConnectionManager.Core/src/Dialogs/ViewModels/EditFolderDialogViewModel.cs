/*
 * Drives a dialog that edits a folder. Prepare keeps the request's folder as the original and
 * binds Name and ParentFolder to a mapped copy. Every property change runs UpdateCommands, so
 * ConfirmCommand re-checks Filled. Filled needs a non-empty name, a change to the folder or its
 * credentials, and a secret name when Secret Server credentials are chosen. Confirm forces
 * validation and, only when there are no errors, writes the current credentials onto the copy and
 * finishes with it. Cancel finishes with Result false.
 */
using System.Collections.Generic;
using System.Security;
using System.Runtime.CompilerServices;
using Autofac.Features.OwnedInstances;
using AutoMapper;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Validation.Rules;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EditFolderDialogViewModel : RepositoryEntityDialogViewModel<EditFolderRequest, FolderDialogResponse>
    {
        private readonly IFolderIsUnequalValidator folderIsUnequalValidator;
        private readonly IMapper mapper;
        /// <summary>
        /// origModel is the folder as received and model is the copy the bindings edit, so the
        /// original object is not modified by the dialog.
        /// </summary>
        private SecretFolder origModel;
        private SecretFolder model;

        public EditFolderDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IMapper mapper,
            Owned<IFolderIsUnequalValidator> folderIsUnequalValidator, 
            IAppWaitStateManager appWaitStateManager,
            ILocalRepositoryContentManager localSecretManager,
            IAppSettings appSettings) : base(navigationService, localization, validation, appWaitStateManager,
            localSecretManager, appSettings)
        {
            this.folderIsUnequalValidator = folderIsUnequalValidator.Value;
            this.mapper = mapper;
            // Confirm is enabled only while Filled returns true, and that is re-evaluated whenever
            // UpdateCommands runs.
            ConfirmCommand = new MvxCommand(Confirm, Filled);
            CancelCommand = new MvxCommand(CloseDialog);
        }

        public IMvxCommand ConfirmCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }

        public string Name
        {
            // Prepare must run before this is read, because model stays null until then.
            get => model.Name;
            set
            {
                model.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string ParentFolder
        {
            get => model.FolderPath;
            set
            {
                model.FolderPath = value;
                RaisePropertyChanged(() => ParentFolder);
            }
        }

        public override void Prepare(EditFolderRequest request)
        {
            base.Prepare(request);
            // Credentials are handed to the base before the copy is made, so later comparisons see
            // the values that were passed in.
            SetCredentials(request.Folder.Credentials);
            origModel = request.Folder;
            // AutoMapper builds a new SecretFolder, which Filled and ValidateModel compare against
            // origModel.
            model = mapper.Map<SecretFolder>(origModel);
        }

        private void SecurePasswordChanged(SecureString securePassword)
        {
            SecurePassword = securePassword;
        }

        private async void ShowSelectSecret()
        {
            var response =
                await navigationService.Navigate<SelectSecretServerSecretDialogViewModel, DummyRequest,
                    SelectSecretServerSecretResponse>(new DummyRequest());
            if (response != null && response.Result)
            {
                SelectedSecret = response.SelectedSecret;
            }
        }

        private bool Filled()
        {
            var credCheck = IsFilled(GetCredentials());
            // For example, with a name set, an unchanged folder and unchanged credentials, Filled
            // is false, so Confirm stays disabled until something differs.
            return !string.IsNullOrEmpty(Name) && (!origModel.Equals(model) ||
                                                   !IsEqualCredentials(model.Credentials)) &&
                   credCheck;
        }

        /// <summary>
        /// Null credentials and any type other than SecretServerCredentials pass; Secret Server
        /// credentials need a secret name that is not empty or whitespace.
        /// </summary>
        private bool IsFilled(Credentials credentials)
        {
            bool credCheck = true;
            if (credentials != null)
            {
                if (credentials is SecretServerCredentials ssc)
                {
                    credCheck = !string.IsNullOrWhiteSpace(ssc.SecretName);
                }
            }

            return credCheck;
        }

        private async void CloseDialog()
        {
            await FinishDialog(new FolderDialogResponse{Result=false});
        }

        private async void Confirm()
        {
            // Validation is forced first so HasErrors reflects the copy's current state, including
            // the uniqueness check.
            ForseValidation();
            if (!HasErrors)
            {
                // Credentials are written to the copy only here, so a cancelled dialog never
                // stores them.
                model.Credentials = GetCredentials();
                await FinishDialog(new FolderDialogResponse {Result = true, Folder = model});
            }
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            var result = validation.Validate(model);
            // The uniqueness check is skipped when the credentials differ, and it runs only after
            // the regular validation has passed.
            if (IsEqualCredentials(model.Credentials))
            {
                //model is equal, check for existing folder path item if model valid
                if (result.IsValid)
                {
                    if (!folderIsUnequalValidator.Validate(model, true).Result)
                    {
                        var myList = new List<ValidationFailure>
                        {
                            new ValidationFailure(nameof(Name), TextSource.GetText("ErrorFolderUnique"))
                        };
                        // Any earlier result is replaced by one holding a single failure on Name.
                        result = new ValidationResult(myList);
                    }
                }
            }

            return result;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            ConfirmCommand.RaiseCanExecuteChanged();
        }

        protected override MvvmCross.ViewModels.MvxInpcInterceptionResult InterceptRaisePropertyChanged(
            System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            // Every property change re-evaluates the commands, and returning NotIntercepted still
            // lets the change notification be raised.
            UpdateCommands();
            return MvvmCross.ViewModels.MvxInpcInterceptionResult.NotIntercepted;
        }

        protected override void CloseDialogAction()
        {
            // Closing through the base behaves like Cancel and finishes with Result false.
            CloseDialog();
        }
    }
}
