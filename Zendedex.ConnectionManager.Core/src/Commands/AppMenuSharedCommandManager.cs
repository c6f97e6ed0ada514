/*
 * Holds the app-wide menu commands that are not owned by one view model, and keeps their enabled
 * state in step with the application mode and with the current repository and folder selection.
 * Selection arrives through two messenger subscriptions, which set SelectedRepository and the
 * folder id. The two create-secret commands read that selection to decide whether they can run.
 * After a secret is created, the manager publishes a folder-selected message, which its own
 * subscription then receives. Mode commands go through the configuration manager and then call
 * RefreshCommands so that bound controls re-query CanExecute.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Commands
{

    /// <summary>
    /// This is responsible for making a command that are to be used at multiple places in our app and not binded to a specific view model.
    /// The commands have to be native or MvvmCross commands
    /// and should have the abilty to revice a parameter when needed
    /// </summary>
    internal class AppMenuSharedCommandManager : MvxNotifyPropertyChanged, IAppMenuSharedCommandManager
    {
        //Selected SecretRepository
        public SecretRepository SelectedRepository { get; set; }

        private readonly IMapper _mapper;

        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Fallback command whose CanExecute always returns false, so a bound control shows as
        /// disabled instead of binding to null. Every settable command property stores this when it
        /// is assigned null.
        /// </summary>
        private readonly IMvxCommand _notImplemented = new MvxCommand(() => { }, () => false);
        private readonly ILocalRepositoryContentManager _localRepositoryContentManager;
        private readonly IAppSettings _appSettings;
        private readonly IConfigurationManager _configurationManager;
        private readonly ISecretRepositoriesProvider _repositoriesProvider;

        /// <summary>
        /// Folder of the current selection; it stays null when the repository root is selected or
        /// the selection has been cleared.
        /// </summary>
        private string _folderId = null;
        /// <summary>
        /// The messenger needs these tokens to be kept alive, because MvvmCross drops a
        /// subscription once its token is collected. This one holds the
        /// RepositoryFolderSelectedMessage subscription; _folderSelectedToken holds the
        /// MasterMenuItemSelectedMessage one.
        /// </summary>
        private readonly MvxSubscriptionToken _repositoryToken;
        private readonly MvxSubscriptionToken _folderSelectedToken;

        IMvxCommand _createFolderCommand;
        /// <summary>
        /// Each setter swaps null for _notImplemented and raises PropertyChanged, so a binding
        /// picks up the replacement command at once.
        /// </summary>
        public IMvxCommand CreateFolderCommand { get => _createFolderCommand; set { _createFolderCommand = value ?? _notImplemented; RaisePropertyChanged(nameof(CreateFolderCommand)); } }

        IMvxCommand _deleteSelectedItemCommand;
        public IMvxCommand DeleteSelectedItemCommand { get => _deleteSelectedItemCommand; set { _deleteSelectedItemCommand = value ?? _notImplemented; RaisePropertyChanged(nameof(DeleteSelectedItemCommand)); } }

        IMvxCommand _cutCommand;
        public IMvxCommand CutCommand { get => _cutCommand; set { _cutCommand = value ?? _notImplemented; RaisePropertyChanged(nameof(CutCommand)); } }

        IMvxCommand _copyCommand;
        public IMvxCommand CopyCommand { get => _copyCommand; set { _copyCommand = value ?? _notImplemented; RaisePropertyChanged(nameof(CopyCommand)); } }

        IMvxCommand _pasteCommand;
        public IMvxCommand PasteCommand { get => _pasteCommand; set { _pasteCommand = value ?? _notImplemented; RaisePropertyChanged(nameof(PasteCommand)); } }

        IMvxCommand _createRdpSecretCommand;
        /// <summary>
        /// No setter: the constructor fixes this command and its SSH twin, and their CanExecute
        /// comes from CanCreateSecretInRepository.
        /// </summary>
        public IMvxCommand CreateRdpSecretCommand { get => _createRdpSecretCommand; }

        IMvxCommand _createSshSecretCommand;
        public IMvxCommand CreateSshSecretCommand { get => _createSshSecretCommand; }

        IMvxCommand _createRdpSecretInRepositoryTreeCommand;
        public IMvxCommand CreateRdpSecretInRepositoryTreeCommand { get => _createRdpSecretInRepositoryTreeCommand; set { _createRdpSecretInRepositoryTreeCommand = value ?? _notImplemented; RaisePropertyChanged(nameof(CreateRdpSecretInRepositoryTreeCommand)); } }

        IMvxCommand _createSshSecretInRepositoryTreeCommand;
        public IMvxCommand CreateSshSecretInRepositoryTreeCommand { get => _createSshSecretInRepositoryTreeCommand; set { _createSshSecretInRepositoryTreeCommand = value ?? _notImplemented; RaisePropertyChanged(nameof(CreateSshSecretInRepositoryTreeCommand)); } }

        IMvxCommand _unlockApplicationCommand;
        /// <summary>
        /// Created on first access and cached; it is enabled only while the app is in locked mode.
        /// </summary>
        public IMvxCommand UnlockApplicationCommand => _unlockApplicationCommand ?? (_unlockApplicationCommand = new MvxCommand(async () => await UnlockApplication(), () => _appSettings.IsAppInLockedMode));
        private async Task UnlockApplication()
        {
            await _configurationManager.UnlockConfiguration();
            RefreshCommands();
            // CanCreateSecretInRepository returns false while locked, so the create-secret
            // commands must re-query once unlocking has finished. RefreshCommands does not cover
            // them.
            CreateRdpSecretCommand.RaiseCanExecuteChanged();
            CreateSshSecretCommand.RaiseCanExecuteChanged();
        }

        private IMvxCommand _enableEncryptedModeCommand;
        /// <summary>
        /// Enabled only in Local or StandAlone mode; Unlocked mode is served by
        /// DisableEncryptedModeCommand instead.
        /// </summary>
        public IMvxCommand EnableEncryptedModeCommand => _enableEncryptedModeCommand ?? (_enableEncryptedModeCommand = new MvxCommand(async () => await EnableEncryptedMode(), () => _appSettings.ApplicationMode == ApplicationMode.Local || _appSettings.ApplicationMode == ApplicationMode.StandAlone));
        private async Task EnableEncryptedMode()
        {
            // The unencrypted storage the command needs is loaded, so it is switched.
            await _configurationManager.TransitionApplicationToEncryptedMode(false, true);
            // The mode has changed, so the Unlock, Enable and Disable commands may have flipped
            // their enabled state.
            RefreshCommands();
        }

        private IMvxCommand _disableEncryptedModeCommand;
        public IMvxCommand DisableEncryptedModeCommand => _disableEncryptedModeCommand ?? (_disableEncryptedModeCommand = new MvxCommand(async () => await DisableEncryptedMode(), () => _appSettings.ApplicationMode == ApplicationMode.Unlocked));
        private async Task DisableEncryptedMode()
        {
            await _configurationManager.ExitApplicationFromEncryptedMode(true);
            RefreshCommands();
        }

        private IMvxCommand _selectApplicationModeCommand;
        /// <summary>
        /// This command and SelectUserDataLocationCommand have no CanExecute predicate, so they are
        /// always enabled. They still refresh the others because the change may alter the mode.
        /// </summary>
        public IMvxCommand SelectApplicationModeCommand => _selectApplicationModeCommand ?? (_selectApplicationModeCommand = new MvxCommand(async () => await SelectApplicationMode()));
        private async Task SelectApplicationMode()
        {
            await _configurationManager.SelectApplicationMode(false);
            RefreshCommands();
        }

        private IMvxCommand _SelectUserDataLocationCommand;
        public IMvxCommand SelectUserDataLocationCommand => _SelectUserDataLocationCommand ?? (_SelectUserDataLocationCommand = new MvxCommand(async () => await SelectUserDataLocation()));
        private async Task SelectUserDataLocation()
        {
            await _configurationManager.SelectUserDataLocation();
            RefreshCommands();
        }

        /// <summary>
        /// Commands that need to be refreshed 
        /// </summary>
        private void RefreshCommands()
        {
            // UnlockApplicationCommand is part of this refresh, so its enabled state follows mode changes.
            UnlockApplicationCommand.RaiseCanExecuteChanged();
            // Because these getters are lazy, the refresh also creates any command that has not
            // yet been accessed.
            EnableEncryptedModeCommand.RaiseCanExecuteChanged();
            DisableEncryptedModeCommand.RaiseCanExecuteChanged();
            SelectApplicationModeCommand.RaiseCanExecuteChanged();
            SelectUserDataLocationCommand.RaiseCanExecuteChanged();
        }

        IMvxCommand _createSecretCommand;
        public IMvxCommand CreateSecretCommand { get => _createSecretCommand; set { _createSecretCommand = value ?? _notImplemented; RaisePropertyChanged(nameof(CreateSecretCommand)); } }

        /// <summary>
        /// Constructor
        /// </summary>
        public AppMenuSharedCommandManager(IAppSettings appSettings, IConfigurationManager configurationManager, ILocalRepositoryContentManager localRepositoryContentManager, ISecretRepositoriesProvider repositoriesProvider, IMvxMessenger messenger, IMapper mapper)
        {
            _localRepositoryContentManager = localRepositoryContentManager;
            _appSettings = appSettings;
            _configurationManager = configurationManager;
            _repositoriesProvider = repositoriesProvider;
            _messenger = messenger;
            _mapper = mapper;

            // Only these two command properties get the fallback here. Cut, Copy, Paste and
            // CreateSecret stay null until a caller assigns them.
            CreateFolderCommand = _notImplemented;
            DeleteSelectedItemCommand = _notImplemented;
            
            //Create Secret Commands
            _createRdpSecretCommand = new MvxCommand(CreateRdpSecretCommandHandlerAsync, CanCreateSecretInRepository);
            _createSshSecretCommand = new MvxCommand(CreateSshSecretCommandHandlerAsync, CanCreateSecretInRepository);
            CreateRdpSecretInRepositoryTreeCommand = _notImplemented;
            CreateSshSecretInRepositoryTreeCommand = _notImplemented;

            //Handle Repository Selection to update command CanExecute
            _repositoryToken = _messenger.SubscribeOnMainThread<RepositoryFolderSelectedMessage>(RepositoryFolderSelectedMessage);
            // Handlers run on the main thread, so the RaiseCanExecuteChanged calls inside them
            // reach UI bindings on that thread.
            _folderSelectedToken = _messenger.SubscribeOnMainThread<MasterMenuItemSelectedMessage>(MasterMenuItemSelectedMessage);
        }

        private void MasterMenuItemSelectedMessage(MasterMenuItemSelectedMessage changedMessage)
        {
            // Selecting the explorer keeps the current repository and folder, so the create-secret
            // commands stay as they were.
            if (changedMessage.SidebarNodeModel == typeof(ExplorerViewModel))
            {
                return;
            }

            // Any other sidebar item clears the selection; with SelectedRepository null,
            // CanCreateSecretInRepository returns false and both create-secret commands disable.
            SelectedRepository = null;
            _folderId = null;

            //Refresh Repository Type commands CanExecute
            CreateRdpSecretCommand.RaiseCanExecuteChanged();
            CreateSshSecretCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Get the currently selected repository and folder ID (if in a folder) 
        /// </summary>
        /// <param name="changeRepositoryFolderMessage"></param>
        private void RepositoryFolderSelectedMessage(RepositoryFolderSelectedMessage changeRepositoryFolderMessage)
        {
            // A message without a repository id leaves the previous selection untouched.
            if (changeRepositoryFolderMessage.RepositoryId == null)
            {
                return;
            }

            _folderId = changeRepositoryFolderMessage.FolderId;
            // This handler also receives the message that NavigateToFolder publishes. After a
            // secret is created, the selection is therefore reset to the repository and folder the
            // secret landed in.
            SelectedRepository = _repositoriesProvider.GetRepository(changeRepositoryFolderMessage.RepositoryId);

            //Refresh Repository Type commands CanExecute
            CreateRdpSecretCommand.RaiseCanExecuteChanged();
            CreateSshSecretCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns true only when the app is not locked and a repository of type LocalRepository is
        /// selected. For example, with the app unlocked and a repository of any other type
        /// selected, the result is false.
        /// </summary>
        private bool CanCreateSecretInRepository()
        {
            if (_appSettings.IsAppInLockedMode)
            {
                return false;
            }

            return SelectedRepository != null && SelectedRepository.Type == SecretRepositoryType.LocalRepository;
        }

        #region CommandHandlers
        /// <summary>
        /// async void because MvxCommand takes a plain Action. An exception other than cancellation
        /// leaves the method, since no caller awaits it.
        /// </summary>
        private async void CreateRdpSecretCommandHandlerAsync()
        {
            // When nothing is selected, the first local repository from the provider is used as
            // the target.
            var secretRepository = SelectedRepository ?? _repositoriesProvider.GetRepositories(SecretRepositoryType.LocalRepository).FirstOrDefault();

            try
            {
                // The new secret gets the current folder as its parent; a null _folderId passes
                // straight through to the secret.
                var rdpSecret = await _localRepositoryContentManager.CreateSecret(new RdpSecret
                {
                    SecretRepositoryId = secretRepository.Id,
                    ParentFolderId = _folderId
                });

                // Navigation uses the ParentFolderId from the returned secret rather than
                // _folderId, so it follows wherever the content manager actually placed it.
                NavigateToFolder(secretRepository, rdpSecret.ParentFolderId);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async void CreateSshSecretCommandHandlerAsync()
        {
            // Same flow as the RDP handler, building an SshSecret in its place.
            var secretRepository = SelectedRepository ?? _repositoriesProvider.GetRepositories(SecretRepositoryType.LocalRepository).FirstOrDefault();

            try
            {
                var sshSecret = await _localRepositoryContentManager.CreateSecret(new SshSecret
                {
                    SecretRepositoryId = secretRepository.Id,
                    ParentFolderId = _folderId
                });

                // Navigates to the folder recorded on the returned secret.
                NavigateToFolder(secretRepository, sshSecret.ParentFolderId);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Navigation goes through the messenger alone: subscribers to
        /// RepositoryFolderSelectedMessage, this class included, react to it.
        /// isSecretCreationDialogVisible defaults to false, and both handlers rely on that default.
        /// </summary>
        private void NavigateToFolder(SecretRepository secretRepository, string folderId, bool isSecretCreationDialogVisible = false)
        {
            // AutoMapper builds the view model, and its Repository.Id supplies the repository id
            // that the message carries.
            var secretRepositoryViewModel = _mapper.Map<SecretRepository, RepositoryViewModel>(secretRepository);

            var navigationMessage = new RepositoryFolderSelectedMessage(this, secretRepositoryViewModel.Repository.Id, folderId, isSecretCreationDialogVisible);
            // Publish delivers to subscribers on the thread each one subscribed with, so this
            // class's own handler runs on the main thread.
            _messenger.Publish(navigationMessage);
        }

        #endregion

    }


}
