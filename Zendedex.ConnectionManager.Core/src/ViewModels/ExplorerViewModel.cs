/*
 * Drives the explorer tab, which lists the repositories or shows the content of a folder in the
 * open repository. The constructor subscribes to messenger messages on the main thread: folder
 * selection, lock and unlock, unlock started and canceled, cleared local credentials and
 * copy-paste changes. Folder selections go through a stack, so one selection is handled at a time
 * and only the newest waiting one is replayed. The Repository setter derives the local and remote
 * permission flags and refreshes the commands. UpdateContent and GetEntities show the open
 * repository's data, or the repository list and a placeholder entity when none is open.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Exceptions;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer.Messages;
using Inline = Zendedex.ConnectionManager.Common.Constants.Inline;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        #region Private members

        /// <summary>
        /// Set only by the Repository setter; it backs both CanAdd and CanLocalModify.
        /// </summary>
        private bool _isLocalRepository;
        /// <summary>
        /// True only when the repository is set, is not local and is not locked; recomputed on
        /// every Repository assignment.
        /// </summary>
        private bool _canRemoteModify;
        private RepositoryViewModel _repository;
        /// <summary>
        /// MvvmCross messenger subscriptions last only while their token is referenced, so each
        /// token is held in a readonly field for the lifetime of this view model.
        /// </summary>
        private readonly MvxSubscriptionToken _repo_locked_subscriber;
        private readonly MvxSubscriptionToken _repo_unlocked_subscriber;
        private readonly MvxSubscriptionToken _clear_local_credentials_subscriber;
        private readonly MvxSubscriptionToken _copy_paste_command_changed_subscriber;
        private readonly MvxSubscriptionToken _repository_tree_selected_item_changed_subscriber;
        private readonly MvxSubscriptionToken _repo_unlock_started_subscriber;
        private readonly MvxSubscriptionToken _repo_unlock_canceled_subscriber;

        private readonly IAppMenuSharedCommandManager _sharedCommands;
        private readonly IConfigurationManager _configurationManager;
        private readonly IUserSettingsProvider _userSettingsProvider;

        private List<SecretRepositoryEntityConnectionType> _secretRepositoryEntityConnectionTypes;

        private SecretRepositoryEntityConnectionType _currentSecretRepositoryEntityConnectionType;

        /// <summary>
        /// Holds the last handled selection message that named a folder; messages without a
        /// FolderId never overwrite it.
        /// </summary>
        private RepositoryFolderSelectedMessage _lastFolderSelectedMessage;

        /// <summary>
        /// Empty until the first folder selection completes; the lock handler and
        /// ResetRepositoryUnlockingState compare message repository ids against it.
        /// </summary>
        private string _selectedRepositoryId = "";

        private CancellationTokenSource _cancellCurrentRepositoriesLoading = new CancellationTokenSource();

        /// <summary>
        /// Doubles as a busy marker and a waiting list: a non-empty stack means a selection is in
        /// progress. It is replaced with a new stack, never cleared, when a pass ends.
        /// </summary>
        private ConcurrentStack<RepositoryFolderSelectedMessage> _repositorySelectedMessages =
            new ConcurrentStack<RepositoryFolderSelectedMessage>();

        private readonly SemaphoreSlim _repositorySelectedEventSemaphore = new SemaphoreSlim(1, 1);

        private MvxInteraction<ResetGridSortAndSelectionSettingsRequest> _resetGridSortAndSelectionSettingsInteraction;

        #endregion
        /// <summary>
        /// Most services go to the base class; the logger is created from the provider for this
        /// type before being passed on.
        /// </summary>
        public ExplorerViewModel(ILifetimeScope scope,
            IMvxNavigationService navigationService, 
            IMapper mapper,
            IFavoriteSecretsProvider favoriteSecretsProvider,
            IMvxMessenger messenger, 
            IAppMenuSharedCommandManager sharedCommands,
            ISecretRepositoriesProvider repositoriesProvider,
            ILocalization localization,
            ISessionManager sessionManager,
            IErrorProcessingManager errorProcessingManager,
            ISecretServerSecretManager secretManager,
            IAppSettings appSettings,
            IAppWaitStateManager appWaitStateManager,
            IConfigurationManager configurationManager,
            IUserSettingsProvider userSettingsProvider,
            IExportImportLocalStorage exportImportLocalStorage,
            IMvxLogProvider logProvider,
            ISecretsGridMetadataProvider gridMetadataProvider,
            ICopyPasteManager copyPasteManager,
			ISecretGroupManager secretGroupManager) :
            base(navigationService, 
                secretManager,
                gridMetadataProvider, sessionManager,
                favoriteSecretsProvider,
                exportImportLocalStorage,
                messenger, 
                mapper,
                appWaitStateManager,
                errorProcessingManager, 
                localization,
                logProvider.GetLogFor<ExplorerViewModel>(), copyPasteManager, appSettings, scope, 
                repositoriesProvider, 
				secretGroupManager)
        {
            _sharedCommands = sharedCommands;
            _configurationManager = configurationManager;
            _userSettingsProvider = userSettingsProvider;

            //Subscribe to all events
#pragma warning disable 4014
            _repo_locked_subscriber = messenger.SubscribeOnMainThread<RepositoryLockedMessage>(OnSecretRepositoryLockedMessage);
            // SubscribeOnMainThread delivers each message on the UI thread, so the handlers can
            // change bound properties and Content directly.
            _repo_unlocked_subscriber = messenger.SubscribeOnMainThread<RepositoryUnlockedMessage>(repositoryUnlockedMessageHandler);
            _clear_local_credentials_subscriber = messenger.SubscribeOnMainThread<ClearLocalCredentialsMessage>(OnClearLocalCredentialsMessage);
            _copy_paste_command_changed_subscriber = messenger.SubscribeOnMainThread<CopyPasteCommandChangedMessage>(copyPasteCommandChangedMessageHandler);
            // Every tree selection first resets the grid's sort and selection, then joins the
            // serialized selection handling.
            _repository_tree_selected_item_changed_subscriber = messenger.SubscribeOnMainThread<RepositoryFolderSelectedMessage>(repositorySelectedEventHandler);
            _repo_unlock_started_subscriber = messenger.SubscribeOnMainThread<RepositoryUnlockingStartedMessage>(OnRepositoryUnlockingStartedMessage);
            _repo_unlock_canceled_subscriber = messenger.SubscribeOnMainThread<RepositoryUnlockingCanceledMessage>(OnRepositoryUnlockingCanceledMessage);
#pragma warning restore 4014

            // Commands built with a second delegate get their enabled state from it, re-read
            // whenever UpdateCommands raises CanExecuteChanged.
            FocusChangedCommand = new MvxCommand<bool>(RepositoryTreeViewFocusChangedHandler);
            ParentClickCommand = new MvxCommand<object>(ParentClickHandler);
            MoveToSelectedCommand = new MvxCommand<object>(MoveToSelectedHandler);
            CreateFolderCommand = new MvxCommand(CreateFolderHandler, CanCreateFolder);
            DuplicateCommand = new MvxCommand(OnDuplicateItem, CanDuplicate);
            CreateRdpSecretCommand = new MvxCommand(CreateRdpHandler, CanCreateRdp);
            CreateSshSecretCommand = new MvxCommand(CreateSshHandler, CanCreateSsh);
            UnlockRepositoryCommand = new MvxCommand(UnlockRepositoryHandler, CanUnlockRepository);
            ConnectToRepositoryCommand = new MvxCommand(ConnectToRepositoryHandler, CanConnectToRepository);
            ResetGridSortAndSelectionSettingsInteraction =
                new MvxInteraction<ResetGridSortAndSelectionSettingsRequest>();
            
            // Starts empty, so bindings have a collection before any content is loaded.
            Content = new MvxObservableCollection<RepositoryEntityViewModel>();
        }

        public MvxInteraction<ResetGridSortAndSelectionSettingsRequest> ResetGridSortAndSelectionSettingsInteraction
        {
            get => _resetGridSortAndSelectionSettingsInteraction;
            private set => _resetGridSortAndSelectionSettingsInteraction = value;
        }

        private IMvxCommand _focusChangedCommand;

        public IMvxCommand FocusChangedCommand
        {
            get => _focusChangedCommand;
            set => _focusChangedCommand = value;
        }

        public override void ViewAppearing()
        {
            
        }

        #region Override members

        /// <summary>
        /// Adding is allowed only inside a local repository; with no repository set the flag is
        /// false.
        /// </summary>
        public override bool CanAdd => _isLocalRepository;

        public override bool CanLocalModify => _isLocalRepository;

        public override bool CanRemoteModify => _canRemoteModify;

        public override TabModelImage? Image => TabModelImage.Explorer;

        public override RepositoryViewModel Repository
        {
            get => _repository;
            // Flags are derived before UpdatePossibilities runs, so that call sees the new
            // repository. For example, a remote locked repository gives _isLocalRepository false
            // and _canRemoteModify false; null gives false for both.
            set
            {
                _repository = value;
                _isLocalRepository = _repository?.IsLocalRepository ?? false;
                _canRemoteModify = _repository != null && !_repository.IsLocalRepository && !_repository.IsLocked;
                if(_repository != null)
                {
                    // The unlocking flag is copied from the provider's repository with the same
                    // Id, so the view model matches the provider's current state.
                    _repository.IsUnlocking =
                        repositoriesProvider.GetRepository(_repository.Id).IsUnlocking;
                }

                UpdatePossibilities();
                
                RaisePropertyChanged(() => Repository);
            }
        }

        public List<SecretRepositoryEntityConnectionType> ConnectionTypes
        {
            get => _secretRepositoryEntityConnectionTypes;
            set
            {
                _secretRepositoryEntityConnectionTypes = value;
                RaisePropertyChanged(() => ConnectionTypes);
            }
        }

        public SecretRepositoryEntityConnectionType CurrentConnectionType
        {
            get => _currentSecretRepositoryEntityConnectionType;
            set
            {
                // ReSharper disable once ExplicitCallerInfoArgument
                if (_currentSecretRepositoryEntityConnectionType?.Name != value?.Name)
                {
                    RaisePropertyChanged(() => CurrentConnectionType);
                    // The returned task is not awaited, so the setter returns before the secrets
                    // have been updated for the new type.
                    SaveCurrentConnectionType(value);
                }
            }
        }

        /// <summary>
        /// Awaits UpdateSecrets with the chosen connection type.
        /// </summary>
        private async Task SaveCurrentConnectionType(SecretRepositoryEntityConnectionType secretRepositoryEntityConnectionType)
        {
            await UpdateSecrets(secretRepositoryEntityConnectionType);
        }

        protected override Task UpdateContent(bool clear = false)
        {
            // An open repository shows its current folder's content, filtered by the search text
            // and read page by page; without one the repositories are listed.
            if (Repository != null)
                return RefreshContentAsync(clear);

            return FakeTask.Yield(() =>
            {
                // With no provider or no repository list, the content is left exactly as it was.
                if (repositoriesProvider == null || repositoriesProvider.GetRepositories() == null)
                {
                    return;
                }

                // The collection is created lazily; clear only matters when entries already exist.
                if (content == null)
                {
                    content = new MvxObservableCollection<RepositoryEntityViewModel>();
                }
                else if(clear)
                {
                    content.Clear();
                }
                
                // Repositories are mapped to view models and added only when Contains does not
                // find them, so a refresh without clear keeps existing entries and appends new
                // ones.
                foreach (RepositoryViewModel repo in mapper.Map<IEnumerable<RepositoryViewModel>>(repositoriesProvider.GetRepositories()))
                {
                    if (!content.Contains(repo))
                    {
                        content.Add(repo);
                    }
                }

                // Content is reassigned and then notified explicitly, and listeners of the content
                // change event are told as well.
                Content = content;
                
                RaisePropertyChanged(() => Content);
                
                RaiseContentChanged();
            });
        }

        protected override Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
        {
            if (Repository != null)
                return GetEntitiesAsync(request);

            // Without an open repository there are no entities; one placeholder entity carries the
            // initial explorer message.
            return Task.FromResult(new GetEntitiesResult {
                Entities = new List<SecretRepositoryEntity>() {
                    new SecretRepositoryEntity() {
                        // The placeholder's name carries the initial explorer message, so the grid
                        // has one row to show it.
                        Name = Inline.InitialExplorerMessage
                    }
                }
            });
        }

        /// <summary>
        /// Showing a given entity causes no reload here; the returned task only wraps an empty
        /// action.
        /// </summary>
        protected override Task ReloadContentToShowEntity(SecretRepositoryEntity entity, bool clearSelection = true)
        {
            return FakeTask.Yield(() => { });
        }

        #endregion

        /// <summary>
        /// Serializes selections. If A is running and B and C arrive meanwhile, the stack is [C, B,
        /// A]; at the end C is popped, B and A are searched for C's repository, the stack is
        /// replaced, and C is replayed only if no match was found. B is dropped in either case.
        /// </summary>
        private async Task RepositoryTreeSelectedItemChanged(
            RepositoryFolderSelectedMessage folderSelectedmessage)
        {
            // A non-empty stack means another selection is being processed, so this one waits on
            // the stack and the call returns at once.
            if (_repositorySelectedMessages.Count > 0)
            {
                _repositorySelectedMessages.Push(folderSelectedmessage);
                return;
            }

            try
            {
                var hold = folderSelectedmessage;
                // Pushing its own message marks the pass as busy before the first await.
                _repositorySelectedMessages.Push(folderSelectedmessage);

                // Messages arriving while this await is pending are stacked above this one.
                await SelectFolder(hold);

                if (hold.FolderId != null)
                {
                    // Keeps the last folder selected, so the view can come back to it.
                    _lastFolderSelectedMessage = hold;
                }

                // Recorded only after the folder was selected, so lock and unlock-state messages
                // compare against the repository really shown.
                _selectedRepositoryId = hold.RepositoryId;

                // The flag given is false with no repository or when IsSecretServerRepository is
                // false; otherwise it is true when the message names no folder or the repository
                // is locked.
                if (Repository == null || !Repository.IsSecretServerRepository)
                    UpdateCommands(false);
                else
                    UpdateCommands(hold.FolderId == null || Repository.IsLocked);
            }
            catch (Exception ex)
            {
                // Errors are logged and handed to error processing; the finally block still resets
                // the stack, so later selections are not blocked.
                _logger.Error(ex.Message, ex);
                await errorProcessingManager.ProcessException(ex);
            }
            finally
            {
                // More than one message means selections arrived while this pass ran.
                if (_repositorySelectedMessages.Count > 1)
                {
                    // TryPop takes the newest message, the only one that may be replayed.
                    _repositorySelectedMessages.TryPop(out var message);
                    var isAlreadyQueued = false;
                    // Enumeration runs from newest to oldest and stops at the first older
                    // message from the popped message's repository.
                    foreach (var oldMessage in _repositorySelectedMessages)
                    {
                        if (oldMessage.RepositoryId == message.RepositoryId)
                        {
                            isAlreadyQueued = true;
                            break;
                        }
                    }

                    // A replay is skipped when an older stacked message names the same repository,
                    // so a repeated click on one vault does not reload it twice. The replay starts
                    // a new pass with an empty stack.
                    _repositorySelectedMessages = new ConcurrentStack<RepositoryFolderSelectedMessage>();
                    if (!isAlreadyQueued)
                    {
                        await RepositoryTreeSelectedItemChanged(message);
                    }
                }
                else
                {
                    // Only this pass's own message was on the stack; an empty stack lets the next
                    // selection start at once.
                    _repositorySelectedMessages = new ConcurrentStack<RepositoryFolderSelectedMessage>();
                }
            }
        }

        protected override Task FolderDoubleClick()
        {
            // The folder is taken once: the tree's selection may reload this explorer meanwhile.
            var entity = selectedEntity;
            return TryExecute(async () =>
            {
                // Only folders react to a double click: the tree node is expanded first, then the
                // folder's content is fetched.
                if (entity is FolderViewModel)
                {
                    ExpandTreeNodeForSelectedEntity(entity);
                    await FetchContentData(entity);
                }
            });
        }

        #region Folder operations

        private async void repositorySelectedEventHandler(RepositoryFolderSelectedMessage folderSelectedmessage)
        {
            // The reset is raised before the busy check, so even a selection that ends up dropped
            // resets the grid for its repository.
            ResetGridSortAndSelectionSettingsInteraction.Raise(new ResetGridSortAndSelectionSettingsRequest {RepositoryId = folderSelectedmessage.RepositoryId});
            await RepositoryTreeSelectedItemChanged(folderSelectedmessage);
        }
        
        /// <summary>
        /// The repository shown is read again when it locks: its secrets go, and a locked
        /// repository shows no folder, only its password request.
        /// </summary>
        private async void OnSecretRepositoryLockedMessage(RepositoryLockedMessage selectedItemChangedMessage)
        {
            // Locks of repositories other than the one last selected are ignored.
            if (selectedItemChangedMessage.RepositoryId != _selectedRepositoryId)
                return;

            await ClearSecrets();
            await FetchRepositoryDataAsync(selectedRepository);
        }

        private async void repositoryUnlockedMessageHandler(RepositoryUnlockedMessage selectedItemChangedMessage)
        {
            // Any unlock message reloads the selected repository, whichever repository it names.
            await FetchRepositoryDataAsync(selectedRepository);
        }

        private void OnRepositoryUnlockingStartedMessage(RepositoryUnlockingStartedMessage repositoryUnlockingStartedMessage)
        {
            ResetRepositoryUnlockingState(repositoryUnlockingStartedMessage.RepositoryId, true);
        }
        
        private void OnRepositoryUnlockingCanceledMessage(RepositoryUnlockingCanceledMessage repositoryUnlockingCanceledMessage)
        {
            ResetRepositoryUnlockingState(repositoryUnlockingCanceledMessage.RepositoryId, false);
        }

        /// <summary>
        /// When the named repository is the selected one and clearCurrentContent is true, the
        /// content type becomes Unlocking or Empty. The flag is then set on the list entry with
        /// that Id when the repositories are listed, or otherwise on the current Repository.
        /// </summary>
        private void ResetRepositoryUnlockingState(string repositoryId, bool isUnlocking, bool clearCurrentContent = true)
        {
            if (clearCurrentContent && _selectedRepositoryId == repositoryId)
            {
                // Reads ContentType after it may have just been changed above, so the lookup below
                // follows the new content type.
                ContentType = isUnlocking ? ExplorerContentType.Unlocking : ExplorerContentType.Empty;
            }
            
            var repositoryViewModel =  ContentType == ExplorerContentType.RepositoryList
                ? content.FirstOrDefault(a => a.Id == repositoryId) as RepositoryViewModel
                : Repository;
            
            if (repositoryViewModel != null)
            {
                repositoryViewModel.IsUnlocking = isUnlocking;

                // Assigning the item back to its own index makes the observable collection raise a
                // replace notification, so the list row is redrawn with the new flag.
                if(ContentType == ExplorerContentType.RepositoryList)
                    Content[Content.IndexOf(repositoryViewModel)] = repositoryViewModel;
            }
        }

        private async void OnClearLocalCredentialsMessage(ClearLocalCredentialsMessage clearLocalCredentialsMessage)
        {
            // Cleared credentials reload the selected repository in the same way as an unlock
            // does.
            await FetchRepositoryDataAsync(selectedRepository);
        }

        private void copyPasteCommandChangedMessageHandler(CopyPasteCommandChangedMessage copyPasteCommandChangedMessage)
        {
            // Copy-paste changes can alter whether duplicating or creating a folder is possible,
            // so only those two commands are re-evaluated.
            DuplicateCommand.RaiseCanExecuteChanged();
            CreateFolderCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Toolbar update commands

        /// <summary>
        /// Raises CanExecuteChanged for this view's own commands, then lets the base class refresh
        /// its commands.
        /// </summary>
        protected override void UpdateCommands()
        {
            ConnectToRepositoryCommand.RaiseCanExecuteChanged();
            UnlockRepositoryCommand.RaiseCanExecuteChanged();
            CreateRdpSecretCommand.RaiseCanExecuteChanged();
            CreateSshSecretCommand.RaiseCanExecuteChanged();

            CreateFolderCommand.RaiseCanExecuteChanged();

            base.UpdateCommands();
        }

        #endregion
    }
}
