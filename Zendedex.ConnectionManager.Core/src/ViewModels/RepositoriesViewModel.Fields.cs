/*
 * The repository tree's data lives here: the id-keyed node dictionary, the displayed collection,
 * the selection, the lock counters and the messenger subscription tokens. Many alias properties
 * are laid over a handful of fields. The aliases are expression-bodied, so each read goes back to
 * the field. Two of them also write: Dictionary replaces the node dictionary for every other alias
 * at once, and SelectedViewModel sets its value through SelectedNode.
 */
using System.Collections.Generic;
using AutoMapper;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// The repositories tree's state that its pieces read, and each piece's own name for a field the class holds.
    /// </summary>
    public sealed partial class RepositoriesViewModel
    {
        /// <summary>The repository nodes by repository id.</summary>
        private Dictionary<string, RepositoryViewModel> _repositories = new Dictionary<string, RepositoryViewModel>();

        /// <summary>The repository nodes as the tree shows them.</summary>
        private MvxObservableCollection<RepositoryViewModel> _repositoryCollection;

        /// <summary>
        /// This is the single node that _selectedItem, CurrentSelectedItem, SelectedItemDetails,
        /// SelectedViewModel and CurrentRepository all read.
        /// </summary>
        private RepositoryEntityViewModel _selectedNode;
        private List<RepositoryEntityViewModel> _selectedItems;
        private bool _isAppInLockedMode;

        /// <summary>How many repositories are still locked (no unlock password kept).</summary>
        private int _lockedRepositoriesCount;

        /// <summary>1 while the repositories are being read on the view's first appearance (LoadRepositories ViewAppearing), else 0.</summary>
        private int _gettingRepositories;

        /// <summary>
        /// MvvmCross keeps a messenger subscription only while its token is referenced, so each
        /// token is held in a field. Disposing a token ends its subscription.
        /// </summary>
        private MvxSubscriptionToken _localStorageLoadedToken;
        private MvxSubscriptionToken _localStorageUnloadedToken;
        private MvxSubscriptionToken _explorerFolderCreatedToken;
        private MvxSubscriptionToken _explorerFolderDeletedToken;
        private MvxSubscriptionToken _explorerFolderRefreshedToken;
        private MvxSubscriptionToken _navigateToFolderToken;
        private MvxSubscriptionToken _masterMenuItemSelectedToken;
        private MvxSubscriptionToken _explorerFolderRenamedToken;
        private MvxSubscriptionToken _repositoryCreatedToken;
        private MvxSubscriptionToken _repositoryLockedToken;
        private MvxSubscriptionToken _repositoryUnlockingStartedToken;
        private MvxSubscriptionToken _repositoryUnlockingCanceledToken;
        private MvxSubscriptionToken _repositoryUnlockedToken;
        private MvxSubscriptionToken _repositoryConnectionSettingsChangedToken;
        private MvxSubscriptionToken _repositoryDeletedToken;
        private MvxSubscriptionToken _signinCanceledToken;
        private MvxSubscriptionToken _clearLocalCredentialsToken;
        private MvxSubscriptionToken _importCompletedToken;
        private MvxSubscriptionToken _bulkCommandCompletedToken;
        private MvxSubscriptionToken _copyPasteCommandChangedToken;

        /// <summary>True when no more than one node is selected.</summary>
        private bool IsSingleSelection => SelectedItems == null || SelectedItems.Count <= 1;

        // readable pieces
        private Dictionary<string, RepositoryViewModel> _repositoryViewModels => _repositories;
        private Dictionary<string, RepositoryViewModel> _repositoryMap => _repositories;
        private Dictionary<string, RepositoryViewModel> _repositoryData => _repositories;
        private Dictionary<string, RepositoryViewModel> RepositoryIndexer => _repositories;
        /// <summary>
        /// This is the only setter among the dictionary aliases. Assigning it replaces
        /// _repositories, and every other alias then returns the new dictionary.
        /// </summary>
        private Dictionary<string, RepositoryViewModel> Dictionary { get => _repositories; set => _repositories = value; }
        /// <summary>
        /// AppState, _waitStateOwner, _waitStateContext and _waitStateSource all return the same
        /// _appWaitStateManager.
        /// </summary>
        private IAppWaitStateManager AppState => _appWaitStateManager;
        private RepositoryEntityViewModel _selectedItem => _selectedNode;
        private IAppMenuSharedCommandManager _sharedCommands => _appMenuSharedCommandManager;
        private IMapper MapService => _mapper;
        private ICopyPasteManager ClipboardService => _copyPasteManager;
        private ISecretRepositoriesProvider RepositoryService => _secretRepositoriesProvider;
        private ISecretRepositoriesProvider _repositoryService => _secretRepositoriesProvider;
        private IMvxMessenger MessageService => _messenger;
        private IMvxMessenger MessageHub => _messenger;
        private IErrorProcessingManager _messageService => _errorProcessingManager;
        private IMvxLog Log => _log;
        private IMvxLog Logger => _log;
        private IMvxLog LogService => _log;
        private IMvxLog _logger => _log;
        /// <summary>
        /// DialogService, ErrorHandler, ExceptionHandler and the other error-manager names all
        /// return _errorProcessingManager, so go by the declared type, not the name.
        /// </summary>
        private IErrorProcessingManager DialogService => _errorProcessingManager;
        private IErrorProcessingManager _dialogService => _errorProcessingManager;
        private IErrorProcessingManager ErrorHandler => _errorProcessingManager;
        private IErrorProcessingManager ExceptionHandler => _errorProcessingManager;
        private IErrorProcessingManager _commonPopUpService => _errorProcessingManager;
        private ILocalization _textProvider => _localization;
        private IAppWaitStateManager _waitStateOwner => _appWaitStateManager;
        private IAppWaitStateManager _waitStateContext => _appWaitStateManager;
        private IAppWaitStateManager _waitStateSource => _appWaitStateManager;
        private IFavoriteSecretsProvider _favoriteSecretsProvider => _favoriteSecrets;
        private IErrorProcessingManager DialogBroker => _errorProcessingManager;
        private IErrorProcessingManager _userInteraction => _errorProcessingManager;
        private Dictionary<string, RepositoryViewModel> _repositoryServices => _repositories;
        private ISecretRepositoriesProvider _externalStorageRepository => _secretRepositoriesProvider;
        /// <summary>
        /// RepositoryService, _repositoryService, _externalStorageRepository and
        /// _secretStoreRepository all return the same provider.
        /// </summary>
        private ISecretRepositoriesProvider _secretStoreRepository => _secretRepositoriesProvider;
        private RepositoryEntityViewModel CurrentSelectedItem => _selectedNode;
        private RepositoryEntityViewModel SelectedItemDetails => _selectedNode;
        /// <summary>
        /// The getter reads the field, but the setter goes through the SelectedNode property, so
        /// whatever that property does on assignment also runs.
        /// </summary>
        private RepositoryEntityViewModel SelectedViewModel { get => _selectedNode; set => SelectedNode = value; }
        /// <summary>
        /// A selected repository node is returned as itself. Any other node is looked up by its
        /// RepositoryId, and a null id searches for the empty key. Example: a folder with
        /// RepositoryId "r1" gives _repositories["r1"] if present, else null. No selection gives
        /// null.
        /// </summary>
        private RepositoryViewModel CurrentRepository => _selectedNode as RepositoryViewModel ?? (_selectedNode != null && _repositories.TryGetValue(_selectedNode.RepositoryId ?? "", out var repository) ? repository : null);
    }
}
