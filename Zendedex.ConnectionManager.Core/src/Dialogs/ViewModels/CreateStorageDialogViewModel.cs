/*
 * Drives a dialog that sets up encrypted local storage from a password and its confirmation. It
 * either creates a new store in the chosen data folder or switches the already loaded store to
 * encrypted, then imports a backup file if one exists. Passwords arrive as SecureString values
 * through the two set commands or the plain string setters. Every property change refreshes the
 * create command's enabled state through InterceptRaisePropertyChanged. On create, validation runs
 * first, the storage and import work runs inside a wait state, and any failure is kept as a
 * message that a second validation pass turns into an error, which keeps the dialog open. The
 * dialog finishes with false on cancel, close or a sign-in canceled message, and with true only
 * after a create that passes validation.
 */
using AutoMapper;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models.Import;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.Validation.Rules;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CreateStorageDialogViewModel : DialogWithValidationViewModelBase<bool, bool>
    {
        /// <summary>
        /// Token for the SigninCanceledMessage subscription, released in FinishDialog so the
        /// handler stops firing once the dialog has finished.
        /// </summary>
        private readonly MvxSubscriptionToken _subscriptionToken;
        private SecureString _securePassword;
        private SecureString _secureConfirmPassword;
        private readonly IExportImportLocalStorage _exportImportLocalStorage;

        private string _dataFolder;
        private string _backupFile;
        /// <summary>
        /// Set when creating, switching or importing throws; ValidateModel turns it into an error,
        /// and it is reset to null at the end of each create attempt.
        /// </summary>
        private string _createStorageErrorMessage;
        private readonly ILocalStorageFacade _localStorage;
        /// <summary>
        /// Reused on every validation and refilled each time from the current secure strings.
        /// </summary>
        private LocalStoragePassword _model;
        private IAppSettings _appSettings;
        private IMvxMessenger _messenger;
        private IMapper _mapper;

        /// <summary>
        /// Text key whose localized value becomes the repository name given to CreateEncrypted or
        /// SwitchToEncrypted.
        /// </summary>
        private const string LocalRepositoryName = "LocalRepositoryName";


        public CreateStorageDialogViewModel(IMvxNavigationService navigationService, ILocalStorageFacade localStorage,
            ILocalization localization, IMvxMessenger messenger, IValidation validation,
            IAppWaitStateManager appWaitStateManager, IAppSettings appSettings, IMapper mapper,
            IExportImportLocalStorage exportImportLocalStorage) : base(navigationService, localization, validation,
            appWaitStateManager)
        {
            // Finishes the dialog with false whenever sign-in is canceled elsewhere.
            _subscriptionToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(async message => { await FinishDialog(false); });
            SetConfirmPasswordCommand =
                new MvxCommand<SecureString>(secureString => { SecureConfirmPassword = secureString; });
            CreateStorageCommand = new MvxCommand(CreateStorageCommandExecute, CanCreateCommandExecute);
            SetPasswordCommand = new MvxCommand<SecureString>(secureString => { SecurePassword = secureString; });
            CancelCommand = new MvxCommand(CancelCommandExecute);
            _mapper = mapper;
            _messenger = messenger;
            _appSettings = appSettings;
            _localStorage = localStorage;
            _dataFolder = appSettings.AppDataFolder;
            _model = new LocalStoragePassword();
            _exportImportLocalStorage = exportImportLocalStorage;
            // A new store is created in DataFolder unless one is loaded (encrypted mode switches it)
            // or in UpgradePassword mode: the loaded store is then encrypted with the new password.
            CreateNew = appSettings.ApplicationMode != Common.Constants.ApplicationMode.UpgradePassword && !localStorage.IsLocalStorageLoaded;
            // In Manage mode there is no cancel button, and CancelCommandExecute asks for
            // confirmation before finishing.
            HasCancelButton = appSettings.ApplicationMode != Common.Constants.ApplicationMode.Manage;

            // Preselects DataFolder plus LocalStorageFileName as the backup only if that file
            // exists; otherwise the path is empty or null, so File.Exists is false and no import
            // runs.
            if (appSettings.UseAltSelectAppModeUi)
            {
                _backupFile = Path.Combine(_dataFolder, appSettings.LocalStorageFileName);
                BackupFile = File.Exists(_backupFile) ? _backupFile : "";
            }
        }

        protected override async Task FinishDialog(bool response)
        {
            // Unsubscribes before finishing so a later cancel message cannot finish the dialog a
            // second time.
            _messenger.Unsubscribe<SigninCanceledMessage>(_subscriptionToken);
            await base.FinishDialog(response);
        }

        public bool CreateNew { get; private set; }

        public bool HasCancelButton { get; private set; }

        public bool EditableFolderPath { get; private set; }

        public override void Prepare(bool request)
        {
            base.Prepare(request);
            // The request flag decides whether the view lets the folder path be edited.
            EditableFolderPath = request;
        }

        public IMvxCommand CancelCommand { get; private set; }
        public IMvxCommand CreateStorageCommand { get; private set; }
        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }
        public IMvxCommand<SecureString> SetConfirmPasswordCommand { get; private set; }

        private bool CanCreateCommandExecute()
        {
            // Both values must be non-empty; a null string gives a null length, and the comparison
            // with zero is then false.
            return SecurePassword?.Length > 0 &&
                   SecureConfirmPassword?.Length > 0;
        }

        public string Password
        {
            // Returns an empty string so the typed password is never read back through binding;
            // only the secure copy is kept.
            get => "";
            set
            {
                SecurePassword = value.ToSecureString();
            }
        }

        public string ConfirmPassword
        {
            get => "";
            set
            {
                SecureConfirmPassword = value.ToSecureString();
            }
        }

        public string DataFolder
        {
            get => _dataFolder;
            set
            {
                _dataFolder = value;
                RaisePropertyChanged(nameof(DataFolder));
            }
        }

        public string BackupFile
        {
            get => _backupFile;
            set
            {
                _backupFile = value;
                RaisePropertyChanged(nameof(BackupFile));
            }
        }

        private SecureString SecurePassword
        {
            // Private, but raising PropertyChanged here triggers the interception that
            // re-evaluates CanCreateCommandExecute.
            get => _securePassword;
            set
            {
                _securePassword = value;
                RaisePropertyChanged(nameof(SecurePassword));
            }
        }

        private SecureString SecureConfirmPassword
        {
            get => _secureConfirmPassword;
            set
            {
                _secureConfirmPassword = value;
                RaisePropertyChanged(nameof(SecureConfirmPassword));
            }
        }

        private async void CancelCommandExecute()
        {
            // A visible cancel button finishes the dialog at once; without one the user must
            // confirm the cancellation first.
            var confirmed = HasCancelButton;

            if (!confirmed)
            {
                confirmed = (bool)await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new ConfirmationRequest("CancelCreateStorageConfirmation", null, null, null));
            }

            if (confirmed)
            {
                await FinishDialog(false);
            }
        }

        private async void CreateStorageCommandExecute()
        {
            // The first validation checks only the password rules, because
            // _createStorageErrorMessage is null at this point.
            ForseValidation();

            if (!HasErrors)
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    try
                    {
                        if (CreateNew)
                        {
                            // Stores the chosen folder in settings before creating, so the
                            // settings point at the new store.
                            _appSettings.AppDataFolder = _dataFolder;

                            // NetworkCredential turns the SecureString into the plain password
                            // that the storage API takes.
                            await _localStorage.CreateEncrypted(_appSettings.AppDataFolder,
                                new NetworkCredential(string.Empty, SecurePassword).Password,
                                TextSource.GetText(LocalRepositoryName));
                        }
                        else
                        {
                            await _localStorage.SwitchToEncrypted(
                                new NetworkCredential(string.Empty, SecurePassword).Password,
                                TextSource.GetText(LocalRepositoryName));
                        }
                    }
                    catch (Exception e)
                    {
                        // Picks the create text or the change-password text, depending on which
                        // operation failed.
                        _createStorageErrorMessage = localization.GetErrorMessageText(CreateNew
                            ? Text.CreateFailureMessage
                            : Text.ChangePasswordErrorFailureMessage);
                    }

                    // Runs after the storage step when the backup path names an existing file.
                    if (File.Exists(_backupFile))
                    {
                        try
                        {
                            var importResult = await _exportImportLocalStorage.Import(_backupFile);

                            // Publishes ImportCompletedMessage only if at least one record
                            // converted, using the first entity's repository id.
                            if (importResult.SuccessConvertedRecordsCount > 0)
                            {
                                var importResultsMessage = new ImportCompletedMessage(this, importResult.Entities.FirstOrDefault().SecretRepositoryId, null, importResult.Entities);
                                _messenger.Publish(importResultsMessage);
                            }

                        }
                        catch (Exception e)
                        {
                            _createStorageErrorMessage =
                                localization.GetErrorMessageText(Text.UnableToRestoreDatabaseFailureMessage);
                        }
                    }
                }

                // The second validation reports any stored failure message, so the dialog stays
                // open and shows it instead of finishing with true.
                ForseValidation();
                if (!HasErrors)
                {
                    await FinishDialog(true);
                }

                // Clearing the message makes the next validation check only the password rules
                // again.
                _createStorageErrorMessage = null;
            }

            // Refreshes command states whether or not validation passed.
            UpdateCommands();
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            // Both passwords are converted to plain strings for the validator, so a null
            // SecureString reaches NetworkCredential here before any input exists.
            _model.Password = new NetworkCredential(string.Empty, SecurePassword).Password;
            _model.ConfirmPassword = new NetworkCredential(string.Empty, SecureConfirmPassword).Password;
            var result = validation.Validate(_model);

            // An operation failure replaces the result only when the password rules pass, so
            // password errors are shown first; the failure has an empty property name.
            if (result.IsValid && !string.IsNullOrEmpty(_createStorageErrorMessage))
            {
                var errorResultsList = new System.Collections.Generic.List<ValidationFailure>() { new ValidationFailure("", _createStorageErrorMessage) };
                result = new ValidationResult(errorResultsList);
            }

            return result;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            CreateStorageCommand.RaiseCanExecuteChanged();
        }

        protected override MvvmCross.ViewModels.MvxInpcInterceptionResult
            InterceptRaisePropertyChanged(
                System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            // Every property change refreshes the commands, and NotIntercepted lets the change
            // notification still go out.
            UpdateCommands();
            return MvvmCross.ViewModels.MvxInpcInterceptionResult.NotIntercepted;
        }

        protected override async void CloseDialogAction()
        {
            // Closing the dialog any other way counts as a cancel and finishes with false.
            await FinishDialog(false);
        }
    }
}
