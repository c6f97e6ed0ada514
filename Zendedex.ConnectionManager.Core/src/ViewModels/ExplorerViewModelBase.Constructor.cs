using AutoMapper;
using Autofac;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// Starting value for the explorer's content type, so the explorer starts on all items
        /// until a subclass or a navigation step picks another.
        /// </summary>
        protected ExplorerContentType contentType = ExplorerContentType.AllItems;
        /// <summary>
        /// Starts as an empty string rather than null, so filtering code can use it before the user
        /// has typed anything.
        /// </summary>
        protected string textForFiltering = "";

        public ExplorerViewModelBase(IMvxNavigationService navigationService, ISecretServerSecretManager secretManager,
            ISecretsGridMetadataProvider gridMetadataProvider, ISessionManager sessionManager,
            IFavoriteSecretsProvider favoriteSecretsProvider, IExportImportLocalStorage exportImportLocalStorage,
            IMvxMessenger messenger, IMapper mapper,
            IAppWaitStateManager appWaitStateManager, IErrorProcessingManager errorProcessingManager,
            ILocalization localization,
            IMvxLog log,
            ICopyPasteManager copyPasteManager,
            IAppSettings appSettings,
            ILifetimeScope scope,
            ISecretRepositoriesProvider repositoriesProvider,
            ISecretGroupManager secretGroupManager)
        {
            this.log = log;
            this.mapper = mapper;
            this.messenger = messenger;
            this.appSettings = appSettings;
            // The default sort is by the nested "Dates.Modified" path, ascending, which means the
            // oldest change comes first. The string has to match a column path that the grid
            // metadata and the sorting request use.
            sortColumn = "Dates.Modified";
            this.localizer = localization;
            this.secretManager = secretManager;
            this.sessionManager = sessionManager;
            sortDirection = ListSortDirection.Ascending;
            this.navigationService = navigationService;
            this.appWaitStateManager = appWaitStateManager;
            this.errorProcessingManager = errorProcessingManager;
            this.favoriteSecretsProvider = favoriteSecretsProvider;
            ExportImportLocalStorage = exportImportLocalStorage;
            this.copyPasteManager = copyPasteManager;
            MetadataProvider = gridMetadataProvider;
            this.scope = scope;
            this.repositoriesProvider = repositoriesProvider;
            this.secretGroupManager = secretGroupManager;

            // The commands are created once, here. Each predicate reads the current flags and
            // selection every time it is evaluated, but the view only sees a change when the
            // commands raise their can-execute events again.
            LoadMoreCommand = new MvxCommand(LoadMoreAction);
            // The multi-remove command reads only CanUnfavorite and ignores its argument. Add and
            // remove therefore gate differently: adding checks the item itself through
            // ModelCanBeFavorited.
            MultiRemoveFavoriteCommand = new MvxCommand<RepositoryEntityViewModel>(MultiRemoveFavoriteAction, _ => CanUnfavorite);
            MultiAddFavoriteCommand = new MvxCommand<RepositoryEntityViewModel>(MultiAddFavoriteAction, ModelCanBeFavorited);
            ItemSelectedCommand = new MvxCommand<RepositoryEntityViewModel>(ItemSelectedAction);
            SetSortingCommand = new MvxCommand<UpdateModelSortingRequest>(UpdateSortingAction);
            FilterChangedCommand = new MvxCommand<string>(FilterChangedAction);
            // Single add and remove share their actions with the multi versions but have no
            // can-execute predicate. They are always enabled, and any check has to happen inside
            // the action.
            AddFavoriteCommand = new MvxCommand<RepositoryEntityViewModel>(MultiAddFavoriteAction);
            RemoveFavoriteCommand = new MvxCommand<RepositoryEntityViewModel>(MultiRemoveFavoriteAction);
            ReloadRepositoryFolderCommand = new MvxCommand(ReloadRepositoryFolderAction);
            RefreshCommand = new MvxCommand(RefreshAction);
            ConnectCommand = new MvxCommand(ConnectAction, () => CanConnect);
            // A row's double-click: a folder opens as the explorer opens it, a connection connects.
            FolderDoubleClickCommand = new MvxAsyncCommand(ItemDoubleClick);
            LaunchSecretCommand = new MvxCommand<SecretLauncher>(LaunchSecretAction);
            DeleteSelectedItemCommand = new MvxCommand(DeleteSelectedItemAction, () => CanDelete());
            // Edit needs a selection as well as CanEdit: the single item (a plain click leaves the
            // list unset) or the listed items, which are edited together.
            EditSelectedItemCommand = new MvxCommand(EditSelectedItemAction, () => CanEdit && SelectedItems?.Count != 0);
            // Cancelling an access request needs the secret to be requestable and also checked
            // out. If either condition is false, the command stays disabled.
            CancelSecretAccessRequestCommand = new MvxCommand(CancelSecretAccessRequestAction, () => IsSecretRequestable && IsCheckedOut);
            // Export runs if either CanExport or CanCopy is set. It needs fewer than two selected
            // items (a plain click leaves the list unset), so an empty selection passes, and the
            // action has to cope with having no item.
            ExportSelectedItemCommand = new MvxCommand(ExportSelectedItemAction, () => (CanExport || CanCopy) && (SelectedItems?.Count ?? 0) < 2);
            // MvxCommand does not await the import. The lambda is async void, so an exception
            // thrown after the first await does not come back through the command, and the view
            // does not wait for the import to finish.
            ImportFromJsonCommand = new MvxCommand(async () => await ImportFromJsonAction(), () => CanImport);
            ImportFromCsvCommand = new MvxCommand(async () => await ImportFromCsvAction(), () => CanImport);
            ImportFromRdpCommand = new MvxCommand(async () => await ImportFromRdpAction(), () => CanImport);
            ImportFromRdcManCommand = new MvxCommand(async () => await ImportFromRdcManAction(), () => CanImport);
            ImportFromDevolutionsCommand = new MvxCommand(async () => await ImportFromDevolutionsAction(), () => CanImport);
            // Unlocking needs a checked-out secret that is not ad hoc and has no check-in already
            // pending.
            UnlockSecretCommand = new MvxCommand(UnlockSecretAction, () => IsCheckedOut && !IsAdHocSecret && !IsCheckInPending);
            // Check-in needs exactly one selected item: HasSelection must be true and
            // HasMultipleSelection false. It also stays off while an earlier check-in is pending,
            // so a second one cannot be started on top of it.
            CheckinCommand = new MvxCommand(CheckinAction, () => IsCheckInOn && !IsCheckInPending && HasSelection && !HasMultipleSelection);
            CheckoutCommand = new MvxCommand(CheckoutAction, () => CheckOutMenuItemEnabled);
            CopyCommand = new MvxCommand(CopyAction, () => !HasMultipleSelection && HasSelection);
            // Cut needs some selection and is disabled when only a secret is selected.
            CutCommand = new MvxCommand(CutAction, () => HasSelection && !HasOnlySecretSelected);
            // Paste works the same way as the imports: the async work runs without being awaited,
            // and CanPaste() decides whether the command is enabled.
            PasteCommand = new MvxCommand(async () => await PasteAction(), () => CanPaste());
            SetSelectedItemsCommand = new MvxCommand<List<RepositoryEntityViewModel>>(SetSelectedItems);
            // The current folder must not be the remote-repositories view, and at least one item
            // must be selected. Because HasMultipleSelection implies HasSelection, the second
            // check reduces to HasSelection.
            CreateSecretCommand = new MvxCommand(CreateSecretAction, () => CanCreate && SelectedFolderOrAll != ExplorerContentType.RemoteRepositories && (HasMultipleSelection || HasSelection)); // to ad-hoc or stored items
            // Unlike CreateSecretCommand, this command depends only on CanCreate and does not need
            // a selection.
            CreateSecretInCurrentFolderCommand = new MvxCommand(CreateSecretInCurrentFolderAction, () => CanCreate); // to currently selected folder
            CreateSshGroupCommand = new MvxCommand(CreateSshGroupAction, () => CanCreateSshGroup);
            EditSecretCommand = new MvxCommand(EditSecretAction, () => CanEditSecret);
            RefreshSecretCommand = new MvxCommand(RefreshSecretAction);
            // Both interactions are created here so that the view can subscribe to them before any
            // request is raised.
            UpdateCommandsInteraction = new MvxInteraction<UpdateCommandsRequest>();
            SelectItemInteraction = new MvxInteraction<RepositoryEntityViewModel>();
        }

        /// <summary>
        /// Whether or not this explorer should display the Zendedex Toolbox menus
        /// </summary>
        public bool HasMenu
        {
            get;
            set;
        }

        /// <summary>
        /// Whether or not this explorer should display format buttons for modifications, such as importing secrets
        /// </summary>
        public bool CanEdit
        {
            get;
            set;
        }

        public bool CanCopy
        {
            get;
            set;
        }

        public bool CanOpen
        {
            get;
            set;
        }

        /// <summary>
        /// Whether or not this explorer should display format buttons for importing data
        /// </summary>
        public bool CanImport
        {
            get;
            set;
        }

        /// <summary>
        /// Create a new item, folder or group
        /// </summary>
        public bool CanCreate
        {
            get;
            set;
        }

        /// <summary>
        /// Add Button is just the quick add Secret button in the far upper right
        /// </summary>
        public virtual bool CanAdd { get; } = false;

        /// <summary>
        /// Can favorite the Favorite selected item(s) in a repository;  I.e. whether or not to display the Star
        /// </summary>
        public bool CanFavorite
        {
            get;
            set;
        }

        /// <summary>
        /// Can be unfavorited -- exists in the Favorite list
        /// </summary>
        public bool CanUnfavorite
        {
            get;
            set;
        }

        /// <summary>
        /// Whether we are able to edit a Secret
        /// </summary>
        public bool CanEditSecret
        {
            get;
            set;
        }

        /// <summary>
        /// Whether we are able to create any Secret at all
        /// </summary>
        public bool CanCreateSecret
        {
            get;
            set;
        }

        public bool CanCreateSshGroup
        {
            get;
            set;
        }

        /// <summary>
        /// This wraps the _folder field with no change notification, so a view bound to Folder does
        /// not see updates made through this setter.
        /// </summary>
        public FolderViewModel Folder
        {
            get => _folder;
            set => _folder = value;
        }

        /// <summary>
        /// Can this repository precipitate changes to a local file
        /// </summary>
        public virtual bool CanLocalModify => true;

        /// <summary>
        /// Can this repository update a remote system
        /// </summary>
        public virtual bool CanRemoteModify => false;

        /// <summary>
        /// The base class has no repository: the getter always returns null and the setter discards
        /// the value. Only subclasses that override this property hold one.
        /// </summary>
        public virtual RepositoryViewModel Repository
        {
            get => null;
            set { }
        }

        /// <summary>
        /// The constructor sets this from the injected export/import storage, but the public setter
        /// lets it be replaced later.
        /// </summary>
        public IExportImportLocalStorage ExportImportLocalStorage
        {
            get => _exportImportLocalStorage;
            set => _exportImportLocalStorage = value;
        }

        public IMvxCommand FilterChangedCommand
        {
            get => _filterChangedCommand;
            set => _filterChangedCommand = value;
        }

        public IMvxCommand ReloadRepositoryFolderCommand { get; private set; }

        public IMvxCommand RefreshCommand { get; private set; }

        public IMvxCommand ItemSelectedCommand
        {
            get => _itemSelectedCommand;
            protected set => _itemSelectedCommand = value;
        }

        /// <summary>
        /// ParentClickCommand is not created in this constructor, and neither are CreateFolder,
        /// CreateRdpSecret, CreateSshSecret, UnlockRepository, ConnectToRepository,
        /// MoveToSelected and Duplicate. These stay null unless a subclass sets them.
        /// </summary>
        public IMvxCommand ParentClickCommand
        {
            get => _parentClickCommand;
            protected set => _parentClickCommand = value;
        }

        public IMvxCommand FolderDoubleClickCommand
        {
            get => _folderDoubleClickCommand;
            protected set => _folderDoubleClickCommand = value;
        }

        public IMvxCommand EditSelectedItemCommand
        {
            get => _editSelectedItemCommand;
            protected set => _editSelectedItemCommand = value;
        }

        public IMvxCommand CreateFolderCommand
        {
            get => _createFolderCommand;
            protected set => _createFolderCommand = value;
        }

        /// <summary>
        /// The DeleteSelectedItem command is stored in the _deleteSelectedFolderCommand field. Its
        /// can-execute check uses only CanDelete, not the selection.
        /// </summary>
        public IMvxCommand DeleteSelectedItemCommand
        {
            get => _deleteSelectedFolderCommand;
            protected set => _deleteSelectedFolderCommand = value;
        }

        public IMvxCommand AddFavoriteCommand
        {
            get => _addFavoriteCommand;
            protected set => _addFavoriteCommand = value;
        }

        public IMvxCommand RemoveFavoriteCommand
        {
            get => _removeFavoriteCommand;
            protected set => _removeFavoriteCommand = value;
        }

        public IMvxCommand MultiAddFavoriteCommand
        {
            get => _multiAddFavoriteCommand;
            protected set => _multiAddFavoriteCommand = value;
        }

        public IMvxCommand MultiRemoveFavoriteCommand
        {
            get => _multiRemoveFavoriteCommand;
            protected set => _multiRemoveFavoriteCommand = value;
        }

        public IMvxCommand ConnectCommand
        {
            get => _connectCommand;
            protected set => _connectCommand = value;
        }

        public IMvxCommand CreateRdpSecretCommand
        {
            get => _createRdpSecretCommand;
            protected set => _createRdpSecretCommand = value;
        }

        public IMvxCommand CreateSshSecretCommand
        {
            get => _createSshSecretCommand;
            protected set => _createSshSecretCommand = value;
        }

        public IMvxCommand ExportSelectedItemCommand
        {
            get => _exportSelectedItemCommand;
            protected set => _exportSelectedItemCommand = value;
        }

        public IMvxCommand UnlockRepositoryCommand
        {
            get => _unlockRepositoryCommand;
            protected set => _unlockRepositoryCommand = value;
        }

        public IMvxCommand ConnectToRepositoryCommand
        {
            // The ConnectToRepository command is stored in the _connectToResourceCommand field.
            get => _connectToResourceCommand;
            protected set => _connectToResourceCommand = value;
        }

        /// <summary>
        /// Run the launcher for a Secret's pre-determined action
        /// </summary>
        public IMvxCommand LaunchSecretCommand
        {
            get => _launchSecretCommand;
            protected set => _launchSecretCommand = value;
        }

        /// <summary>
        /// List View Scroll To Bottom loading more results
        /// </summary>
        public IMvxCommand LoadMoreCommand
        {
            get => _loadMoreCommand;
            protected set => _loadMoreCommand = value;
        }

        /// <summary>
        /// User clicks a column, changing how the grid view is sorted
        /// </summary>
        public IMvxCommand SetSortingCommand
        {
            get => _setSortingCommand;
            protected set => _setSortingCommand = value;
        }

        public IMvxCommand UnlockSecretCommand
        {
            get => _unlockSecretCommand;
            protected set => _unlockSecretCommand = value;
        }

        /// <summary>
        /// Cancel a request for secret access
        /// </summary>
        public IMvxCommand CancelSecretAccessRequestCommand
        {
            get => _cancelSecretAccessRequestCommand;
            protected set => _cancelSecretAccessRequestCommand = value;
        }

        public IMvxCommand CheckinCommand
        {
            get => _checkinCommand;
            protected set => _checkinCommand = value;
        }

        public IMvxCommand CheckoutCommand
        {
            get => _checkoutCommand;
            protected set => _checkoutCommand = value;
        }

        public IMvxCommand MoveToSelectedCommand
        {
            get => _moveToSelected;
            protected set => _moveToSelected = value;
        }

        public IMvxCommand DuplicateCommand
        {
            get => _secretDuplicateCommand;
            protected set => _secretDuplicateCommand = value;
        }

        /// <summary>
        /// Create A SecretViewModel in whatever the current selected folder is
        /// </summary>
        public IMvxCommand CreateSecretInCurrentFolderCommand
        {
            get => _createSecretToCurrentFolderCommand;
            protected set => _createSecretToCurrentFolderCommand = value;
        }

        /// <summary>
        /// Create A SecretViewModel in whatever the a pre-determined folder;  The SecretViewModel won't be available via the repository without re-syncing
        /// </summary>
        public IMvxCommand CreateSecretCommand
        {
            get => _createSecretCommand;
            protected set => _createSecretCommand = value;
        }

        /// <summary>
        /// Bring up a Secret dialog for the selected item
        /// </summary>
        public IMvxCommand EditSecretCommand
        {
            get => _editSecretCommand;
            protected set => _editSecretCommand = value;
        }

        /// <summary>
        /// Command to be bound to the ImportFromJson button
        /// </summary>
        public IMvxCommand ImportFromJsonCommand
        {
            get => _importFromJsonCommand;
            protected set => _importFromJsonCommand = value;
        }

        /// <summary>
        /// Command to be bound to the ImportFromCsv button
        /// </summary>
        public IMvxCommand ImportFromCsvCommand
        {
            get => _importFromCsvCommand;
            protected set => _importFromCsvCommand = value;
        }

        /// <summary>
        /// Command to be bound to the ImportFromRdp button
        /// </summary>
        public IMvxCommand ImportFromRdpCommand
        {
            get => _importFromRdpCommand;
            protected set => _importFromRdpCommand = value;
        }

        /// <summary>
        /// Command to be bound to the ImportFromRdcMan button
        /// </summary>
        public IMvxCommand ImportFromRdcManCommand
        {
            get => _importFromRdcManCommand;
            protected set => _importFromRdcManCommand = value;
        }

        /// <summary>
        /// Command to be bound to the ImportFromDevolutionsCommand button
        /// </summary>
        public IMvxCommand ImportFromDevolutionsCommand
        {
            get => _importFromDevolutionsCommand;
            protected set => _importFromDevolutionsCommand = value;
        }

        public IMvxCommand CreateSshGroupCommand
        {
            get => _createSshGroupCommand;
            protected set => _createSshGroupCommand = value;
        }

        /// <summary>
        /// The setter is public, unlike the other commands, so outside code can replace the
        /// selection command.
        /// </summary>
        public IMvxCommand<List<RepositoryEntityViewModel>> SetSelectedItemsCommand
        {
            get => _setSelectedItemsCommand;
            set => _setSelectedItemsCommand = value;
        }

        /// <summary>
        /// Refreshes a Secret from TSS
        /// </summary>
        public IMvxCommand RefreshSecretCommand
        {
            get => _refreshSecretCommand;
            protected set => _refreshSecretCommand = value;
        }

        public MvxInteraction<UpdateCommandsRequest> UpdateCommandsInteraction
        {
            get => _updateCommandsInteraction;
            protected set => _updateCommandsInteraction = value;
        }

        public MvxInteraction<RepositoryEntityViewModel> SelectItemInteraction
        {
            get => _selectItemInteraction;
            protected set => _selectItemInteraction = value;
        }
    }
}
