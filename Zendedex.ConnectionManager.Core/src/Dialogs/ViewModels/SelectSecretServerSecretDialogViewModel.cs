/*
 * Drives a dialog where the user browses secret-server repositories as a tree, picks a repository
 * or folder, and pages through its secrets to return one chosen secret with its server URL.
 * Prepare maps the provider's repositories, keeps the secret-server ones sorted by name, indexes
 * them by Id and starts loading every unlocked one. Selecting a node, changing the filter and
 * loading more all fetch through GetNextSecretsPage, using Secrets.Count as the offset, and share
 * IsLoading so that a fetch started while another runs returns at once. Messenger handlers
 * subscribed in the constructor swap repository view models in Repositories and the Id index as
 * repositories lock, unlock, start unlocking or cancel unlocking, and FinishDialog removes those
 * subscriptions. The view is told to select or expand tree nodes through two interactions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;



namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SelectSecretServerSecretDialogViewModel :
        DialogViewModelBase<DummyRequest, SelectSecretServerSecretResponse>
    {
        /// <summary>
        /// Secrets requested per fetch; with Offset taken from Secrets.Count, the first page asks
        /// for items 0–29 and a LoadMore after it asks from offset 30.
        /// </summary>
        private const int RepositoryEntityPageSize = 30;
        private readonly ISecretRepositoriesProvider secretRepositoriesProvider;
        private readonly IMapper mapper;
        private readonly IConfigurationManager configurationManager;
        private readonly IMvxMessenger messenger;
        private readonly IErrorProcessingManager errorProcessingManager;
        private readonly IMvxLog logger;
        private SecretViewModel selectedSecret;
        private MvxObservableCollection<RepositoryViewModel> repositories;
        private MvxObservableCollection<SecretViewModel> secrets;
        /// <summary>
        /// Filled once in Prepare and walked by ViewOnLoad; the message handlers replace entries in
        /// Repositories and repositoriesIndexedById, not in this list.
        /// </summary>
        private List<RepositoryViewModel> repositoryList { get; set; }
        private RepositoryViewModel selectedRepository;
        private FolderViewModel selectedFolder;
        /// <summary>
        /// Current view model for each repository Id; the handlers overwrite an entry when they
        /// rebuild a view model, and the indexer throws KeyNotFoundException for an Id that was
        /// never added.
        /// </summary>
        private Dictionary<string, RepositoryViewModel> repositoriesIndexedById;
        /// <summary>
        /// The four tokens are kept so FinishDialog can unsubscribe each handler when the dialog
        /// closes.
        /// </summary>
        private readonly MvxSubscriptionToken secretServerRepositoryLockedMessageToken;
        private readonly MvxSubscriptionToken secretServerRepositoryUnlockedMessageToken;
        private readonly MvxSubscriptionToken secretServerRepositoryUnlockingStartedMessageToken;
        private readonly MvxSubscriptionToken secretServerRepositoryUnlockingCanceledMessageToken;
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// 0 or 1, set by SelectNode through compare-exchange so a second selection is refused
        /// while one runs; UnlockRepository reads it and does nothing during a selection.
        /// </summary>
        private volatile int selectNodeInProgress = 0;
        /// <summary>
        /// 0 or 1, set by UnlockRepository; reset by UnlockRepository after its call and by
        /// OnRepositoryUnlocked, and a reset of a flag already at 0 changes nothing.
        /// </summary>
        private volatile int unlockInProgress = 0;

        public SelectSecretServerSecretDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IMapper mapper,
            IMvxMessenger messenger,
            IConfigurationManager configurationManager,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IErrorProcessingManager errorProcessingManager,
            IMvxLogProvider logProvider,
            IAppWaitStateManager appWaitStateManager) : base(navigationService,
            localization, appWaitStateManager)
        {
            this.secretRepositoriesProvider = secretRepositoriesProvider;
            this.mapper = mapper;
            this.configurationManager = configurationManager;
            this.messenger = messenger;
            this.errorProcessingManager = errorProcessingManager;

            logger = logProvider.GetLogFor<SelectSecretServerSecretDialogViewModel>();
            SelectTreeViewNodeInteraction = new MvxInteraction<SelectTreeViewNodeRequest>();
            ExpandTreeViewNodeInteraction = new MvxInteraction<ExpandTreeViewNodeRequest>();
            Secrets = new MvxObservableCollection<SecretViewModel>();
            SelectCommand = new MvxCommand(Select, CanSelect);
            CancelCommand = new MvxCommand(Cancel);
            LoadMoreCommand = new MvxCommand(LoadMore);
            ViewLoadedCommand = new MvxCommand<object>(ViewOnLoad);
            SelectNodeCommand = new MvxCommand<object>(SelectNode);
            UnlockRepositoryCommand = new MvxCommand(UnlockRepository, CanUnlockRepository);
            FilterChangedCommand = new MvxCommand<string>(OnFilterChanged);

            // Handlers run on the main thread, so they can change the collections bound to the
            // view.
            secretServerRepositoryLockedMessageToken = messenger.SubscribeOnMainThread<RepositoryLockedMessage>(OnRepositoryLocked);
            secretServerRepositoryUnlockedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockedMessage>(OnRepositoryUnlocked);
            secretServerRepositoryUnlockingStartedMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockingStartedMessage>(OnRepositoryUnlockingStartedMessage);
            secretServerRepositoryUnlockingCanceledMessageToken = messenger.SubscribeOnMainThread<RepositoryUnlockingCanceledMessage>(OnRepositoryUnlockingCanceledMessage);
        }

        public MvxInteraction<SelectTreeViewNodeRequest> SelectTreeViewNodeInteraction { get; private set; }

        public MvxInteraction<ExpandTreeViewNodeRequest> ExpandTreeViewNodeInteraction { get; private set; }

        public IMvxCommand SelectCommand { get; set; }

        public IMvxCommand CancelCommand { get; set; }

        public IMvxCommand LoadMoreCommand { get; set; }

        public IMvxCommand ViewLoadedCommand { get; private set; }

        public IMvxCommand SelectNodeCommand { get; private set; }

        public IMvxCommand UnlockRepositoryCommand { get; private set; }

        public IMvxCommand FilterChangedCommand { get; set; }

        public SecretViewModel SelectedSecret
        {
            get => selectedSecret;
            set
            {
                selectedSecret = value;
                _= RaisePropertyChanged(() => SelectedSecret);
                // CanSelect depends only on this property, so the Select command's enabled state
                // is refreshed each time it changes.
                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        public RepositoryViewModel SelectedRepository
        {
            get => selectedRepository;
            set { selectedRepository = value; _ = RaisePropertyChanged(() => SelectedRepository); }
        }

        public FolderViewModel SelectedFolder
        {
            get => selectedFolder;
            set { selectedFolder = value; _ = RaisePropertyChanged(() => SelectedFolder); }
        }

        public MvxObservableCollection<RepositoryViewModel> Repositories
        {
            get => repositories;
            set { repositories = value; _ = RaisePropertyChanged(() => Repositories); }
        }

        public MvxObservableCollection<SecretViewModel> Secrets
        {
            get => secrets;
            set { secrets = value; RaisePropertyChanged(() => Secrets); }
        }

        private string _textForFiltering = string.Empty;
        public string TextForFiltering
        {
            get { return _textForFiltering; }
            set
            {
                // Setting the same text does nothing; a new value is stored and the first page is
                // reloaded with it.
                if (!_textForFiltering.Equals(value))
                {
                    _textForFiltering = value;
                    GetRepositorySecrets();
                    _ = RaisePropertyChanged(() => TextForFiltering);
                }
            }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                _ = RaisePropertyChanged(() => IsLoading);
            }
        }
        public override void Prepare()
        {
            base.Prepare();

            // Only repositories whose mapped view model reports IsSecretServerRepository are kept,
            // ordered by name, and the Id index is built from the same list.
            var repositoryEntities = secretRepositoriesProvider.GetRepositories();
            repositoryList = mapper.Map<IEnumerable<SecretRepository>, IEnumerable<RepositoryViewModel>>(repositoryEntities)
                                .Where(x => x.IsSecretServerRepository)
                                .OrderBy(x => x.Name)
                                .ToList();
            repositoriesIndexedById = repositoryList.ToDictionary(x => x.Id);

            var firstLoad = false;
            // Each async lambda returns at its first await, so all unlocked repositories load
            // concurrently and Repositories is assigned before any load completes.
            repositoryList.ForEach(async x =>
            {
                if (!x.IsLocked)
                {
                    using (await AppWaitState.CreateWaitState(appWaitStateManager))
                    {
                        IsLoading = true;
                        await LoadRepository(x);
                        IsLoading = false;

                        // The first repository whose load finishes, in completion order rather
                        // than name order, is selected in the tree and has its secrets fetched.
                        if (!firstLoad)
                        {
                            firstLoad = true;

                            SelectTreeViewNode(x);
                            // Called after IsLoading is reset, because SelectNode returns without
                            // doing anything while IsLoading is true.
                            SelectNode(x);
                        }
                    }
                }
            });
            Repositories = new MvxObservableCollection<RepositoryViewModel>(repositoryList);
        }

        private void OnFilterChanged(string e)
        {
            // The setter already starts a reload when the text changed; this second call returns
            // at once if that reload is still running, since it checks IsLoading.
            TextForFiltering = e;

            GetRepositorySecrets();
        }

        /// <summary>
        /// Appends the next page to Secrets; e.g. with 60 secrets shown, the request uses offset 60
        /// and page size 30.
        /// </summary>
        private async void LoadMore()
        {
            if (IsLoading)
                return;

            try
            {
                IsLoading = true;

                var secrets = await GetNextSecretsPage();
                foreach (var secret in secrets)
                {
                    Secrets.Add(secret);
                }
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception e)
            {
                await errorProcessingManager.ShowErrorMessageToUser(e.Message);

                logger.Error($"Failed to load secrets due to {e}");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// True only when a repository is selected and it is locked.
        /// </summary>
        private bool CanUnlockRepository()
        {
            if (SelectedRepository == null)
                return false;
            var repositoryViewModel = repositoriesIndexedById[SelectedRepository.Id];
            return repositoryViewModel!=null && SelectedRepository.IsLocked;
        }

        private async Task<IEnumerable<SecretViewModel>> GetNextSecretsPage()
        {
            // Secrets only, sorted by name ascending; subfolders are searched only when a folder
            // is selected and filter text is present.
            return await GetRepositorySecretsFromRepository(new GetEntitiesRequest
            {
                SortColumn = "name",
                SortDirection = ListSortDirection.Ascending,
                ReturnSecretsOnly = true,
                FilterText = TextForFiltering,
                Folder = SelectedFolder?.SecretFolder,
                IncludeSubfolders = SelectedFolder != null && !string.IsNullOrEmpty(TextForFiltering),
                Offset = Secrets.Count,
                PageSize = RepositoryEntityPageSize
            });
        }

        private async Task<IEnumerable<SecretViewModel>> GetRepositorySecretsFromRepository(GetEntitiesRequest request)
        {
            // Uses the adapter of SelectedRepository, so a repository must be selected before any
            // fetch.
            var entitiesResult = await SelectedRepository.Adapter.GetEntities(request);
            var entities = entitiesResult.Entities;
            return entities.Select(Map);
        }

        /// <summary>
        /// Reloads the first page for the current filter; the text is captured first so a change
        /// made during the load can be detected afterwards.
        /// </summary>
        private async void GetRepositorySecrets()
        {
            if (IsLoading)
                return;

            var filterText = TextForFiltering;

            try
            {
                IsLoading = true;

                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    // A null SelectedRepository makes the lifted negation null, which ?? turns
                    // into false, so the fetch runs only for a selected, unlocked repository.
                    if (!SelectedRepository?.IsLocked ?? false)
                    {
                        // Clearing first makes the request's Offset zero.
                        Secrets.Clear();
                        var repositorySecrets = await GetNextSecretsPage();
                        Secrets.ReplaceWith(repositorySecrets);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception e)
            {
                await errorProcessingManager.ShowErrorMessageToUser(e.Message);

                logger.Error($"Failed to load secrets due to {e}");
            }
            finally
            {
                IsLoading = false;
            }
            // If the user typed while this load ran, the setter's own reload returned early on
            // IsLoading; e.g. captured "a" but now "ab" triggers one more reload with "ab".
            if (filterText != TextForFiltering)
                GetRepositorySecrets();
        }

        private void ViewOnLoad(object o)
        {
            // Expands only repositories already unlocked when the view loads; unlocked ones later
            // are expanded by OnRepositoryUnlocked.
            repositoryList.ForEach(ExpandNodeIfUnlocked);
        }

        private void SelectTreeViewNode(RepositoryViewModel nodeViewModel)
        {
            if (nodeViewModel != null)
            {
                SelectTreeViewNodeInteraction.Raise(new SelectTreeViewNodeRequest
                {
                    NodeViewModel = nodeViewModel
                });
            }
        }

        private void ExpandTreeViewNode(RepositoryViewModel nodeViewModel)
        {
            ExpandTreeViewNodeInteraction.Raise(new ExpandTreeViewNodeRequest
            {
                NodeViewModel = nodeViewModel
            });
        }

        /// <summary>
        /// Accepts a folder or a repository node; a folder selects its owning repository, found
        /// through the Id index, plus the folder itself.
        /// </summary>
        private async void SelectNode(object parameter)
        {
            // Refuses while a fetch is running or another selection holds the flag; the
            // compare-exchange sets the flag from 0 to 1 in the same step as the check.
            if (parameter == null || IsLoading
                || 1 == Interlocked.CompareExchange(ref selectNodeInProgress, 1, 0))
            {
                return;
            }
            try
            {
                IsLoading = true;
                // The list and folder are reset first so the fetch starts at offset 0, and picking
                // a repository node clears any earlier folder.
                Secrets.Clear();
                SelectedFolder = null;

                var folderViewModel = parameter as FolderViewModel;
                var newRepository = parameter as RepositoryViewModel;
                if (folderViewModel != null)
                {
                    newRepository = repositoriesIndexedById[folderViewModel.RepositoryId];
                    SelectedFolder = folderViewModel;
                }
                SelectedRepository = newRepository;

                // A locked repository is selected but no secrets are fetched, leaving the list
                // empty.
                if (!SelectedRepository.IsLocked)
                {
                    using (await AppWaitState.CreateWaitState(appWaitStateManager))
                    {
                        var repositorySecrets = await GetNextSecretsPage();
                        Secrets.ReplaceWith(repositorySecrets);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception e)
            {
                await errorProcessingManager.ShowErrorMessageToUser(e.Message);

                logger.Error($"Failed to load secrets due to {e}");
            }
            finally
            {
                IsLoading = false;
            }
            // Released after the finally block, so the flag is cleared on success and on every
            // caught exception.
            Interlocked.CompareExchange(ref selectNodeInProgress, 0, 1);
        }

        private async void UnlockRepository()
        {
            // Compare-exchange with 0 and 0 reads selectNodeInProgress atomically without changing
            // it; the second exchange claims unlockInProgress.
            if (1 == Interlocked.CompareExchange(ref selectNodeInProgress, 0, 0)
                || 1 == Interlocked.CompareExchange(ref unlockInProgress, 1, 0))
            {
                return;
            }

            try
            {
                // Runs only for a repository still marked locked in the index; failures are logged
                // but not shown to the user.
                var repositoryViewModel = repositoriesIndexedById[SelectedRepository.Id];
                if (repositoryViewModel!=null && repositoryViewModel.IsLocked)
                {
                    await configurationManager.UnlockRepository(repositoryViewModel.Id);
                }
            }
            catch (Exception e)
            {
                logger.Error($"Failed to unlock repository due to {e}");
            }
            // The flag is cleared here once the unlock call has returned or failed. OnRepositoryUnlocked may
            // clear it as well, and because of the compare-exchange a second clear has no effect.
            Interlocked.CompareExchange(ref unlockInProgress, 0, 1);
        }

        /// <summary>
        /// Connects and loads the folder tree on the thread pool; IsLocked is cleared only after
        /// both succeed, so a failed load leaves it unchanged.
        /// </summary>
        private async Task LoadRepository(RepositoryViewModel repositoryViewModel)
        {
            try
            {
                await Task.Run(async () =>
                {
                    await repositoryViewModel.ConnectToRepository();
                    await repositoryViewModel.LoadFolderTreeFromRepository();
                    repositoryViewModel.IsLocked = false;
                });
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception e)
            {
                await errorProcessingManager.ShowErrorMessageToUser(e.Message);

                logger.Error($"Failed to refresh nodes due to {e}");
            }
        }

        private void OnRepositoryLocked(RepositoryLockedMessage repositoryLockedMessage)
        {
            // Builds a fresh view model from the provider's current state and puts it at the old
            // one's position in both Repositories and the index.
            var repositoryViewModel = repositoriesIndexedById[repositoryLockedMessage.RepositoryId];
            var refreshedViewModel = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(repositoryViewModel.Id));
            Repositories[Repositories.IndexOf(repositoryViewModel)] = refreshedViewModel;
            repositoriesIndexedById[refreshedViewModel.Id] = refreshedViewModel;

            SelectTreeViewNode(refreshedViewModel);
        }

        /// <summary>
        /// Builds a fresh view model on the thread pool and connects it; if that fails, the error
        /// is logged, the unlock flag is released and the tree keeps the old entry.
        /// </summary>
        private async void OnRepositoryUnlocked(RepositoryUnlockedMessage repositoryUnlockedMessage)
        {
            var repositoryViewModel = repositoriesIndexedById[repositoryUnlockedMessage.RepositoryId];
            RepositoryViewModel refreshedViewModel = null;
            try
            {
                await Task.Run(async () =>
                {
                    refreshedViewModel = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(repositoryUnlockedMessage.RepositoryId));
                    await refreshedViewModel.ConnectToRepository();
                    await refreshedViewModel.LoadFolderTreeFromRepository();
                });
            }
            catch (Exception e)
            {
                logger.Error($"Failed to refresh nodes due to {e}");
                Interlocked.CompareExchange(ref unlockInProgress, 0, 1);
                return;
            }

            SelectedRepository = refreshedViewModel;
            // Runs the connect and tree load a second time through LoadRepository, which is what
            // clears IsLocked on the new view model.
            await LoadRepository(refreshedViewModel);

            var index = Repositories.IndexOf(repositoryViewModel);
            // If the old view model is no longer in Repositories, nothing is replaced and only
            // UnlockRepository's own reset clears unlockInProgress.
            if (index != -1)
            {
                Repositories[index] = refreshedViewModel;

                repositoriesIndexedById[refreshedViewModel.Id] = refreshedViewModel;

                SelectTreeViewNode(refreshedViewModel);
                ExpandTreeViewNode(refreshedViewModel);
                // Selects, expands and then fetches secrets; SelectNode does nothing if a fetch or
                // another selection is still running.
                SelectNode(refreshedViewModel);
                Interlocked.CompareExchange(ref unlockInProgress, 0, 1);
            }
        }

        private void OnRepositoryUnlockingStartedMessage(RepositoryUnlockingStartedMessage repositoryUnlockedMessage)
        {
            var repositoryViewModel = repositoriesIndexedById[repositoryUnlockedMessage.RepositoryId];
            repositoryViewModel.IsUnlocking = true;
            // The same instance is written back to its slot, which raises a replace notification
            // so bound views re-read its IsUnlocking state.
            Repositories[Repositories.IndexOf(repositoryViewModel)] = repositoryViewModel;
        }

        private void OnRepositoryUnlockingCanceledMessage(RepositoryUnlockingCanceledMessage repositoryUnlockingCanceledMessage)
        {
            var repositoryViewModel = repositoriesIndexedById[repositoryUnlockingCanceledMessage.RepositoryId];
            // Replaces the view model with one rebuilt from the provider, dropping the IsUnlocking
            // mark set when unlocking started.
            var refreshedViewModel = mapper.Map<RepositoryViewModel>(secretRepositoriesProvider.GetRepository(repositoryViewModel.Id));
            Repositories[Repositories.IndexOf(repositoryViewModel)] = refreshedViewModel;
            repositoriesIndexedById[refreshedViewModel.Id] = refreshedViewModel;
        }

        private async void Select()
        {
            await FinishDialog(new SelectSecretServerSecretResponse
            {
                SelectedSecret = SelectedSecret,
                SelectedSecretSecretServerUrl = (SelectedRepository.Repository as SecretServerRepository).Url,
                Result = true
            });
        }

        private async void Cancel()
        {
            await FinishDialog(new SelectSecretServerSecretResponse
            {
                Result = false
            });
        }

        protected override void CloseDialogAction()
        {
            // Closing the dialog any other way counts as a cancel, so the unsubscribe in
            // FinishDialog still runs.
            Cancel();
        }

        protected override Task FinishDialog(SelectSecretServerSecretResponse response)
        {
            // All four subscriptions are removed before finishing so no handler changes the
            // collections after the dialog closes.
            messenger.Unsubscribe<RepositoryLockedMessage>(secretServerRepositoryLockedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockedMessage>(secretServerRepositoryUnlockedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockingStartedMessage>(secretServerRepositoryUnlockingStartedMessageToken);
            messenger.Unsubscribe<RepositoryUnlockingCanceledMessage>(secretServerRepositoryUnlockingCanceledMessageToken);
            return base.FinishDialog(response);
        }

        private bool CanSelect() => SelectedSecret != null;

        /// <summary>
        /// The as cast gives null for an entity that isn't a Secret, and that null is what gets
        /// mapped.
        /// </summary>
        private SecretViewModel Map(SecretRepositoryEntity r) => mapper.Map<SecretViewModel>(r as Secret);

        private void ExpandNodeIfUnlocked(RepositoryViewModel repositoryViewModel)
        {
            if (!repositoryViewModel.IsLocked)
            {
                ExpandTreeViewNode(repositoryViewModel);
            }
        }
    }
}
