/*
 * Edits the credentials of one folder or a set of folders in a single dialog. Prepare maps the
 * request's folder and folder list into SecretFolder objects and passes their credentials to the
 * base class. The base class tracks whether the credentials changed, and Save is enabled only
 * while they have. On save, the edited credentials are applied through GetCredentials and the
 * folders are returned with Result true. Cancel or close returns Result false.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using System.ComponentModel;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class BulkEditFoldersDialogViewModel : BulkItemsDialogViewModel<EditFolderRequest,FolderDialogResponse>
    {
        private SecretFolder _model;
        private List<SecretFolder> _folders;
        private readonly IMapper _mapper;          

        public BulkEditFoldersDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,IValidation validation, IMapper mapper,
            IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings) : base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
        {
            SaveCommand = new MvxCommand(Save, () => CredentialsHasChanges);
            CancelCommand = new MvxCommand(CloseDialogAction);
            _mapper = mapper;
        }

        public int FoldersCount => _folders.Count;

        public IMvxCommand SaveCommand { get; private set; }

        public IMvxCommand CancelCommand { get; private set; }


        public override void Prepare(EditFolderRequest request)
        {
            base.Prepare(request); 

            // A null request folder leaves _model null, so SetCredentials receives null as the
            // single credentials, next to the list built from every mapped folder.
            _model = request.Folder==null?null:_mapper.Map<SecretFolder>(request.Folder);
            _folders = request.Folders.Select(s => _mapper.Map<SecretFolder>(s)).ToList();
            
            SetCredentials(_model?.Credentials, _folders.Select(s => s.Credentials).ToList());
        }

        protected override async void CloseDialogAction()
        {
            await FinishDialog(new FolderDialogResponse { Result = false});
        }
        
        /// <summary>
        /// Every property change re-checks the commands so that Save follows CredentialsHasChanges.
        /// Returning NotIntercepted lets the change notification still be raised.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            return validation.Validate(_model);
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            SaveCommand.RaiseCanExecuteChanged();
        }

        private async void Save()
        {
            // While validation errors exist, Save returns before FinishDialog, so the dialog stays
            // open.
            if (HasErrors)
                return;
            
            base.Save();
            

            // Credentials are rewritten only when something changed; otherwise the mapped folders
            // are returned as they were prepared.
            if (CredentialsHasChanges)
            {
                if (_folders != null)
                {                
                    foreach (var folder in _folders)
                    {
                        // GetCredentials is passed each folder's own credentials, and its result
                        // replaces that folder's credentials.
                        folder.Credentials = GetCredentials(folder.Credentials);
                    }

                }
                else
                {
                    _model.Credentials = GetCredentials(_model.Credentials);
                }
            }

            // The response carries both the single folder, which may be null, and the folder list.
            await FinishDialog(new FolderDialogResponse
            {
                Result = true,
                Folder = _model,
                Folders = _folders
            });
        }
    }
}
