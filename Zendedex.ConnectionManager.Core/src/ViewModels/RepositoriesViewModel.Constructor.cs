/*
 * Builds the repository explorer view model. The constructor stores the injected services and
 * wires most commands to a handler plus a CanExecute predicate that reads one of the flag
 * properties below. It hands the secret-creation commands to the shared menu manager and
 * subscribes to the messenger events that drive tree updates. The flag setters raise no
 * notification themselves; a command sees a new value only when its CanExecute is next queried.
 * Setting SelectedNode also sets IgnoreSelection, whose setter reruns UpdatePossibilities, so
 * command availability is recomputed on every node change.
 */
using System.Diagnostics.CodeAnalysis;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        private int _selectingStartupRepository = 0;
        /// <summary>
        /// Starts true, so selection is treated as ignored until something clears it. The
        /// IgnoreSelection property writes this field and reruns UpdatePossibilities.
        /// </summary>
        private bool _ignoreSelection = true;

        /// <summary>
        /// Setup runs in a fixed order: fields first, then commands, then the shared-command hookup
        /// and the subscriptions, because the predicates and message handlers read these fields.
        /// The last step copies the locked-mode flag from appSettings through the property, so
        /// bound views get a change notification.
        /// </summary>
        public RepositoriesViewModel(IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            AutoMapper.IMapper mapper,
            IAppMenuSharedCommandManager sharedCommands,
            IErrorProcessingManager errorProcessingManager,
            IConfigurationManager configurationManager,
            IAppSettings appSettings,
            IAppWaitStateManager appWaitStateManager,
            IUserSettingsProvider userSettingsProvider,
            IExportImportLocalStorage exportImportLocalStorage,
            ISessionManager sessionManager,
            IMvxLogProvider logProvider,
            IFavoriteSecretsProvider favoriteSecretsProvider,
            ILocalization localization,
            ICopyPasteManager copyPasteManager,
            ISecretGroupManager secretGroupManager)
        {
            _navigationService = navigationService;
            _secretRepositoriesProvider = secretRepositoriesProvider;
            _mapper = mapper;
            _messenger = messenger;
            _appMenuSharedCommandManager = sharedCommands;
            _errorProcessingManager = errorProcessingManager;
            _configurationManager = configurationManager;
            _appWaitStateManager = appWaitStateManager;
            _userSettingsProvider = userSettingsProvider;
            _exportImportLocalStorage = exportImportLocalStorage;
            _appSettings = appSettings;
            _localization = localization;
            _log = logProvider.GetLogFor<RepositoriesViewModel>();
            _favoriteSecrets = favoriteSecretsProvider;
            _copyPasteManager = copyPasteManager;
            _sessionManager = sessionManager;
            _secretGroupManager = secretGroupManager;

            // Commands built as MvxCommand<T> pass the view's command parameter to their handler.
            // Commands built without a second argument are always executable.
            ViewLoadedCommand = new MvxCommand<object>(ViewLoaded);
            SelectNodeCommand = new MvxCommand<object>(NodeSelected);
            ReloadExplorerCommand = new MvxCommand(ReloadSelectedNode);
            FocusChangedCommand = new MvxCommand<bool>(FocusChangedAsync);
            // Each lambda is evaluated whenever CanExecute is asked, so it reads the current flag
            // value. CanAdd gates folder, RDP and SSH creation together.
            CreateFolderCommand = new MvxCommand(CreateFolderAsync, ()=>CanAdd);
            DeleteFolderCommand = new MvxCommand(DeleteFolderAsync, ()=>CanModify);
            CreateRdpSecretCommand = new MvxCommand(CreateRdpSecretAsync, ()=> CanAdd);
            CreateSshSecretCommand = new MvxCommand(CreateSshSecretAsync, ()=>CanAdd);
            // Unlocking uses a method check rather than a stored flag, so its availability is
            // computed afresh on each query.
            UnlockRepositoryCommand = new MvxCommand(UnlockRepositoryAsync, ()=>CanUnlockRepository());
            RefreshRepositoryCommand = new MvxCommand(RefreshRepositoryAsync, ()=>CanRefreshRepository);
            // The predicate receives the same object parameter as MoveToSelected, so the check
            // sees the same target the move would use.
            MoveToSelectedCommand = new MvxCommand<object>(MoveToSelected, CanMoveToSelected);
            ExportSelectedItemCommand = new MvxCommand(ExportSelectedAsync, ()=>CanExport);
            EditFolderCommand = new MvxCommand(EditFolderAsync, () => CanEditFolder);
            // All five import commands share CanImportVault, so they are enabled or disabled
            // together.
            ImportFromJsonCommand = new MvxCommand(ImportFromJsonAsync, () => CanImportVault);
            ImportFromCsvCommand = new MvxCommand(ImportFromCsvAsync, () => CanImportVault);
            ImportFromDevolutionsCommand = new MvxCommand(ImportFromDevolutionsAsync, () => CanImportVault);
            ImportFromRdpCommand = new MvxCommand(ImportFromRdpAsync, () => CanImportVault);
            ImportFromRdcManCommand = new MvxCommand(ImportFromRdcManAsync, () => CanImportVault);
            ConnectCommand = new MvxCommand(Connect, () => CanConnect);
            // SSH group creation is gated by CanConnect, the same condition as ConnectCommand, not
            // by CanAdd.
            CreateSshGroupCommand = new MvxCommand(AddSshGroup, () => CanConnect);
            CopyCommand = new MvxCommand(Copy, () => CanCopy);
            // Cut shares CanModify with folder deletion, while Copy has its own CanCopy flag.
            CutCommand = new MvxCommand(Cut, () => CanModify);
            PasteCommand = new MvxCommand(Paste, () => CanPaste);
            CreateSecretCommand = new MvxCommand(BeginSecretCreation, () => CanCreateSecret);
            AddFavoriteCommand = new MvxCommand(AddFavorite);

            //support for share the commands to main menu
            _sharedCommands.CreateRdpSecretInRepositoryTreeCommand = CreateRdpSecretCommand;
            // The same command instances are handed over, so the main menu and the tree run the
            // same handlers and predicates.
            _sharedCommands.CreateSshSecretInRepositoryTreeCommand = CreateSshSecretCommand;
            _sharedCommands.CreateSecretCommand = CreateSecretCommand;

            //support for repository/store selection
            SelectTreeViewNodeInteraction = new MvxInteraction<SelectTreeViewNodeRequest>();
            // These interactions let the view model ask the view to select or expand a tree node,
            // or to refresh command state, without holding a reference to the view.
            ExpandTreeViewNodeInteraction = new MvxInteraction<ExpandTreeViewNodeRequest>();
            UpdateCommandsInteraction = new MvxInteraction<UpdateCommandsRequest>();

            //support for  Import/Export
            _localStorageLoadedToken = _messenger.SubscribeOnMainThread<LocalStorageLoadedMessage>(SetSelectedRepositoryBasedOnStorageConfiguration);
            // Each subscription token is kept in a field because MvvmCross messenger subscriptions
            // are weak by default and end once their token is no longer referenced.
            // SubscribeOnMainThread delivers handlers on the UI thread, so they can change bound
            // collections.
            _localStorageUnloadedToken = _messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(OnLocalStorageUnloadedMessage);

            //support for repository explorer
            _explorerFolderCreatedToken = _messenger.SubscribeOnMainThread<ExplorerFolderCreatedMessage>(CreateAndAddFolder);
            _explorerFolderDeletedToken = _messenger.SubscribeOnMainThread<ExplorerFolderDeletedMessage>(OnExplorerFolderDeletedMessage);
            _explorerFolderRefreshedToken = _messenger.SubscribeOnMainThread<ExplorerFolderRefreshedMessage>(ExplorerFolderRefreshed);
            _navigateToFolderToken = _messenger.SubscribeOnMainThread<NavigateToFolderMessage>(NavigateToFolder);
            _masterMenuItemSelectedToken = _messenger.SubscribeOnMainThread<MasterMenuItemSelectedMessage>(HandleMasterMenuItemSelectedMessageAsync);
            _explorerFolderRenamedToken = _messenger.SubscribeOnMainThread<ExplorerFolderRenamedMessage>(CreateAndUpdateFolder);

            //support for repository and store
            _repositoryCreatedToken = _messenger.SubscribeOnMainThread<RepositoryCreatedMessage>(RepositoryCreatedMessageHandler);
            _repositoryLockedToken = _messenger.SubscribeOnMainThread<RepositoryLockedMessage>(OnRepositoryLockedMessage);
            _repositoryUnlockingStartedToken = _messenger.SubscribeOnMainThread<RepositoryUnlockingStartedMessage>(OnRepositoryUnlockingStartedMessage);
            _repositoryUnlockingCanceledToken = _messenger.SubscribeOnMainThread<RepositoryUnlockingCanceledMessage>(OnRepositoryUnlockingCanceledMessage);
            // This message and the connection-settings message both go to overloads of Handle,
            // chosen by message type.
            _repositoryUnlockedToken = _messenger.SubscribeOnMainThread<RepositoryUnlockedMessage>(Handle);
            _repositoryConnectionSettingsChangedToken = _messenger.SubscribeOnMainThread<RepositoryConnectionSettingsChangedMessage>(Handle);
            _repositoryDeletedToken = _messenger.SubscribeOnMainThread<RepositoryDeletedMessage>(RepositoryDeletedMessageHandler);
            _signinCanceledToken = _messenger.SubscribeOnMainThread<SigninCanceledMessage>(OnSigninCanceledMessage);
            _clearLocalCredentialsToken = _messenger.SubscribeOnMainThread<ClearLocalCredentialsMessage>(OnClearLocalCredentialsMessage);
            _importCompletedToken = _messenger.SubscribeOnMainThread<ImportCompletedMessage>(OnImportCompleted);
            _bulkCommandCompletedToken = _messenger.SubscribeOnMainThread<ExplorerBulkCommandCompletedMessage>(OnExplorerBulkCommandCompleted);
            _copyPasteCommandChangedToken = _messenger.SubscribeOnMainThread<CopyPasteCommandChangedMessage>(OnCopyPasteCommandChangedMessage);

            IsAppInLockedMode = appSettings.IsAppInLockedMode;
        }

        #region Commands

        /// <summary>
        /// Commands with private setters are assigned only inside the class. Those with public
        /// setters can be replaced from outside, and get-only ones are fixed once the constructor
        /// builds them.
        /// </summary>
        public IMvxCommand ViewLoadedCommand { get; private set; }

        public IMvxCommand FocusChangedCommand { get; set; }

        public IMvxCommand SelectNodeCommand { get; private set; }

        public IMvxCommand ConnectCommand { get; private set; }

        public IMvxCommand CreateSshGroupCommand { get; private set; }

        public IMvxCommand ReloadExplorerCommand { get; private set; }

        public IMvxCommand CreateFolderCommand { get; private set; }

        public IMvxCommand DeleteFolderCommand { get; private set; }

        public IMvxCommand CreateRdpSecretCommand { get; private set; }

        public IMvxCommand CreateSshSecretCommand { get; private set; }

        public IMvxCommand UnlockRepositoryCommand { get; private set; }

        public IMvxCommand RefreshRepositoryCommand { get; private set; }

        public IMvxCommand MoveToSelectedCommand { get; private set; }

        public IMvxCommand ExportSelectedItemCommand { get; set; }

        public IMvxCommand CreateSecretCommand { get; set; }
        
        public IMvxCommand EditFolderCommand { get; }

        public IMvxCommand ImportFromJsonCommand { get; }

        public IMvxCommand ImportFromCsvCommand { get; }

        public IMvxCommand ImportFromDevolutionsCommand { get; }

        public IMvxCommand ImportFromRdpCommand { get; }

        public IMvxCommand ImportFromRdcManCommand { get; }

        public IMvxCommand CopyCommand { get; set; }

        public IMvxCommand CutCommand { get; set; }

        public IMvxCommand PasteCommand { get; set; }

        public IMvxCommand AddFavoriteCommand { get; set; }

        #endregion

        #region Interactions
        public MvxInteraction<SelectTreeViewNodeRequest> SelectTreeViewNodeInteraction { get; private set; }

        public MvxInteraction<ExpandTreeViewNodeRequest> ExpandTreeViewNodeInteraction { get; private set; }

        public MvxInteraction<UpdateCommandsRequest> UpdateCommandsInteraction { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// A plain flag with no change notification. CreateFolderCommand, CreateRdpSecretCommand
        /// and CreateSshSecretCommand read it through their predicates.
        /// </summary>
        public bool CanAdd
        {
            get => _canAdd;
            set
            {
                _canAdd = value;
            }
        }

        /// <summary>
        /// Read only by CopyCommand's predicate.
        /// </summary>
        public bool CanCopy
        {
            get => _canCopy;
            set => _canCopy = value;
        }

        /// <summary>
        /// Read only by PasteCommand's predicate.
        /// </summary>
        public bool CanPaste
        {
            get => _canPaste;
            set => _canPaste = value;
        }

        /// <summary>
        /// Read by the predicates of both DeleteFolderCommand and CutCommand.
        /// </summary>
        public bool CanModify
        {
            get => _canModify;
            set => _canModify = value;
        }
        
        /// <summary>
        /// No command built in the constructor reads this flag or CanUnfavorite; AddFavoriteCommand
        /// is created without a predicate.
        /// </summary>
        public bool CanFavorite
        {
            get => _canFavorite;
            set=> _canFavorite=value;
        }

        public bool CanUnfavorite
        {
            get => _canUnfavorite;
            set => _canUnfavorite = value;
        }

        /// <summary>
        /// Read by CreateSecretCommand, which is also shared with the main menu, so this flag
        /// governs both places.
        /// </summary>
        public bool CanCreateSecret
        {
            get => _canCreateSecret;
            set=> _canCreateSecret=value;
        }

        /// <summary>
        /// Every assignment, even of an unchanged value, reruns UpdatePossibilities. The setter
        /// raises no property change of its own.
        /// </summary>
        public bool IgnoreSelection
        {
            get => _ignoreSelection;
            set
            {
                _ignoreSelection = value;
                UpdatePossibilities();
            }
        }

        /// <summary>
        /// Raises a change notification on every set, whether or not the value changed.
        /// </summary>
        public bool IsAppInLockedMode
        {
            get => _isAppInLockedMode;
            set
            {
                _isAppInLockedMode = value;
                RaisePropertyChanged(() => IsAppInLockedMode);
            }
        }

        public MvxObservableCollection<RepositoryViewModel> Repositories
        {
            get => _repositoryCollection;
            set
            {
#pragma warning disable 618
                _repositoryCollection = value;
#pragma warning restore 618
                RaisePropertyChanged(() => Repositories);
            }
        }

        /// <summary>
        /// Order matters here. IgnoreSelection = true runs UpdatePossibilities against the new node
        /// before the SelectedNode change is raised, so listeners see command state already
        /// recomputed. Assigning null goes through the same path.
        /// </summary>
        public RepositoryEntityViewModel SelectedNode
        {
            get => _selectedNode;
            set
            {
                _selectedNode = value;
                IgnoreSelection = true;
                RaisePropertyChanged(() => SelectedNode);
            }
        }

        #endregion
    }
}
