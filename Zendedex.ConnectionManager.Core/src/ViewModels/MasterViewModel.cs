/*
 * Drives the master menu: section navigation commands, a sorted list of secret repositories and a
 * locked-mode flag. Locked mode starts from the app settings and changes on local-storage and
 * sign-in messages; each change re-evaluates every command's CanExecute, and most section commands
 * run only while unlocked. The repository list is loaded once per storage-loaded cycle, either on
 * LocalStorageLoadedMessage or when the view appears with the configuration already unlocked. That
 * load then subscribes to create, lock, unlock, settings and delete messages, which patch the list
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{

    public sealed class MasterViewModel : ViewModelBase<DummyRequest>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxMessenger _messenger;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;
        private readonly IMapper _mapper;
        private readonly IConfigurationManager _configurationManager;

        private IAppMenuSharedCommandManager _sharedCommands;

        /// <summary>
        /// Subscription tokens are kept in fields because MvvmCross messenger subscriptions are
        /// weakly referenced by default, so a dropped token can silently end its subscription.
        /// </summary>
        private MvxSubscriptionToken _folderSelectedToken;
        private MvxSubscriptionToken _repositoryCreatedToken;
        private MvxSubscriptionToken _repositoryUnlockedToken;
        private MvxSubscriptionToken _repositoryLockedToken;
        private MvxSubscriptionToken _configSetToken;
        private readonly MvxSubscriptionToken _configUnlockedToken;
        private MvxSubscriptionToken _repositoryDeletedToken;
        private MvxObservableCollection<RepositoryViewModel> _repositories;
        private readonly MvxSubscriptionToken _localStorageUnloadedToken;
        private MvxSubscriptionToken _localStorateLoadedToken;

        private bool _isAppInLockedMode;
        private bool _loaded = false;
        /// <summary>
        /// Int gate for Interlocked: 0 means the repository list may be loaded, 1 means a load has
        /// already started; only the storage-unloaded handler sets it back to 0.
        /// </summary>
        private int _isLoading = 0;

        public bool IsAppInLockedMode
        {
            get
            {
                return _isAppInLockedMode;
            }
            set
            {
               
                // Every write, even of an unchanged value, notifies the view and re-queries
                // CanExecute on the commands that depend on this flag.
                _isAppInLockedMode = value;
                this.RaisePropertyChanged(() => this.IsAppInLockedMode);
                UpdateSharedCommandState();
            }
        }

        public MasterViewModel(
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IMapper mapper, 
            IAppMenuSharedCommandManager sharedCommands,
            IConfigurationManager configurationManager,
            IAppSettings appSettings
            )
        {
            _navigationService = navigationService;
            _messenger = messenger;
            _secretRepositoriesProvider = secretRepositoriesProvider;
            _mapper = mapper;
            _configurationManager = configurationManager;

            SharedCommands = sharedCommands;

            // Active sessions has no CanExecute predicate, so it stays usable in locked mode, as
            // do the configuration and global settings commands below.
            ActiveSessionsCommand = new MvxCommand(async () =>
               {
                   await GoToFragment<ActiveSessionsViewModel>();
               });

            FavoritesCommand = new MvxCommand(async () =>
               {
                   await GoToFragment<FavoritesViewModel>();
               }, () => !IsAppInLockedMode);

            RecentCommand = new MvxCommand(async () =>
               {
                   await GoToFragment<RecentConnectionsViewModel>();
               }, () => !IsAppInLockedMode);

            SharedSecretsCommand = new MvxCommand(async () =>
               {
                   await GoToFragment<SharedSecretsViewModel>();
               }, () => !IsAppInLockedMode);

            ConnectionsCommand = new MvxCommand(async () =>
              {
                  await GoToFragment<ExplorerViewModel>();

                  // Both ids are null, so this view model's own folder-selected handler ignores
                  // the message and raises no selection interactions.
                  _messenger.Publish(new RepositoryFolderSelectedMessage(this, null, null));
              }, () => !IsAppInLockedMode);

            SelectRepositoryCommand = new MvxCommand<RepositoryViewModel>(cr =>
           {
               // A null argument throws here instead of publishing a selection message with no id.
               if (cr == null)
                   throw new ArgumentNullException("model");

               _messenger.Publish(new MasterMenuItemSelectedMessage(this, cr.Id, cr.GetType()));
           });

            ConfigurationsCommand = new MvxCommand(async () =>
            {
                await _configurationManager.OpenSecretServerDialogs();
            });

            GlobalSettingsCommand = new MvxCommand(async () =>
            {
                await _configurationManager.UpdateGlobalSettings();
            });

            // Subscribed from construction so the first storage load builds the menu; ViewAppeared
            // may drop this subscription when it loads directly.
            _localStorateLoadedToken = messenger.SubscribeOnMainThread<LocalStorageLoadedMessage>(this.OnLocalStorageLoadedMessage);

            _localStorageUnloadedToken = messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>((message) =>
            {
                // Unloading relocks the menu, reopens the load gate, renews the loaded-message
                // subscription in case ViewAppeared removed it, and empties the list so the next
                // load starts fresh.
                IsAppInLockedMode = true;
                _isLoading = 0;
                _messenger.Unsubscribe<LocalStorageLoadedMessage>(_localStorateLoadedToken);
                _localStorateLoadedToken = _messenger.SubscribeOnMainThread<LocalStorageLoadedMessage>(this.OnLocalStorageLoadedMessage);
                Repositories = new MvxObservableCollection<RepositoryViewModel>();
            });

            // A cancelled sign-in only locks the menu; the repository list is left as it is.
            _configUnlockedToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>((message) =>
            {
                IsAppInLockedMode = true;
            });

            ResetNavigationCheckedButtonsInteraction = new MvxInteraction<ResetNavigationCheckedButtonsRequest>();
            SelectRepositoryItemInteraction = new MvxInteraction<SelectRepositoryItemRequest>();

            // Must come after every command and SharedCommands are assigned, because the setter
            // calls RaiseCanExecuteChanged on all of them and would hit null otherwise.
            IsAppInLockedMode = appSettings.IsAppInLockedMode;
        }

        public MvxInteraction<ResetNavigationCheckedButtonsRequest> ResetNavigationCheckedButtonsInteraction { get; private set; }

        public MvxInteraction<SelectRepositoryItemRequest> SelectRepositoryItemInteraction { get; private set; }

        public IAppMenuSharedCommandManager SharedCommands
        {
            get
            {
                return _sharedCommands;
            }
            set
            {
                _sharedCommands = value;
                this.RaisePropertyChanged(() => this.SharedCommands);
            }
        }

        #region Commands
        public IMvxCommand ActiveSessionsCommand { get; private set; }

        public IMvxCommand FavoritesCommand { get; set; }

        public IMvxCommand RecentCommand { get; set; }

        public IMvxCommand SharedSecretsCommand { get; set; }

        public IMvxCommand ConnectionsCommand { get; set; }

        public IMvxCommand ConfigurationsCommand { get; set; }

        public IMvxCommand GlobalSettingsCommand { get; set; }

        public IMvxCommand SelectRepositoryCommand { get; private set; }
        #endregion

        public MvxObservableCollection<RepositoryViewModel> Repositories
        {
            get { return _repositories; }
            set
            {
                _repositories = value;
                this.RaisePropertyChanged(() => this.Repositories);
            }
        }

        /// <summary>
        /// async void because the messenger calls it as a fire-and-forget handler; the lock is
        /// lifted before the list is loaded.
        /// </summary>
        private async void OnLocalStorageLoadedMessage(LocalStorageLoadedMessage message)
        {
            IsAppInLockedMode = false;
            await this.UnloadMenu();
        }

        private async Task UnloadMenu()
        {
            // Atomically sets the gate from 0 to 1, so only the first caller per cycle loads; a
            // second call, from the message or from ViewAppeared, returns at once.
            if (Interlocked.CompareExchange(ref _isLoading, 1, 0) == 1)
                return;

            List<RepositoryViewModel> repositories = null;
            // The provider query and mapping run on a worker thread; the collection is assigned
            // after the await.
            await Task.Run(() => repositories = this.GetSecretRepositories());
           
            // Local repositories come first, then each group by name: local "Zeta" and remote
            // "Alpha" give order Zeta, Alpha.
            this.Repositories = new MvxObservableCollection<RepositoryViewModel>(
                                                        repositories
                                                        .OrderByDescending(x => x.IsLocalRepository)
                                                        .ThenBy(s => s.Name));

            // Subscribed only after Repositories exists, because these handlers index into or
            // insert into that collection.
            _folderSelectedToken = _messenger.SubscribeOnMainThread<RepositoryFolderSelectedMessage>(this.OnSelectedConnectionTypeMenuItemMessage);
            _repositoryCreatedToken = _messenger.SubscribeOnMainThread<RepositoryCreatedMessage>(this.OnRepositoryCreatedMessage);
            _repositoryUnlockedToken = _messenger.SubscribeOnMainThread<RepositoryUnlockedMessage>(this.OnRepositoryUnlockedMessage);
            _repositoryLockedToken = _messenger.SubscribeOnMainThread<RepositoryLockedMessage>(this.OnRepositoryLockedMessage);
            _configSetToken = _messenger.SubscribeOnMainThread<RepositoryConnectionSettingsChangedMessage>(this.OnRepositoryConnectionSettingsChangedMessage);
            _repositoryDeletedToken = _messenger.SubscribeOnMainThread<RepositoryDeletedMessage>(this.OnRepositoryDeletedMessage);
        }

        private void OnSelectedConnectionTypeMenuItemMessage(RepositoryFolderSelectedMessage message)
        {
            // Only a message carrying a repository id clears the checked navigation buttons and
            // highlights that repository.
            if (message.RepositoryId != null)
            {
                ResetNavigationCheckedButtonsInteraction.Raise(new ResetNavigationCheckedButtonsRequest());

                SelectRepositoryItemInteraction.Raise(new SelectRepositoryItemRequest() { RepositoryId = message.RepositoryId });
            }
        }

        private void OnRepositoryCreatedMessage(RepositoryCreatedMessage message)
        {
            // The new repository is fetched and mapped, then inserted at the position GetMenuIndex
            // computes rather than at the end.
            var menuItem = _mapper.Map<SecretRepository, RepositoryViewModel>(_secretRepositoriesProvider.GetRepository(message.RepositoryId));

            this.Repositories.Insert(this.GetMenuIndex(menuItem), menuItem);
        }

        private void OnRepositoryUnlockedMessage(RepositoryUnlockedMessage message)
        {
            // Expects the repository to be in the list; First throws InvalidOperationException if
            // it is not. The entry is replaced with a freshly mapped item at the same index.
            var existingMenuItem = this.Repositories.First(cr => cr.Id == message.RepositoryId);
            var replacementMenuItem = _mapper.Map<SecretRepository, RepositoryViewModel>(_secretRepositoriesProvider.GetRepository(message.RepositoryId));

            this.Repositories[this.Repositories.IndexOf(existingMenuItem)] = replacementMenuItem;
        }

        private void OnRepositoryLockedMessage(RepositoryLockedMessage message)
        {
            var existingMenuItem = this.Repositories.First(cr => cr.Id == message.RepositoryId);
            var replacementMenuItem = _mapper.Map<SecretRepository, RepositoryViewModel>(_secretRepositoriesProvider.GetRepository(message.RepositoryId));

            this.Repositories[this.Repositories.IndexOf(existingMenuItem)] = replacementMenuItem;
        }
         


        private void OnRepositoryConnectionSettingsChangedMessage(RepositoryConnectionSettingsChangedMessage message)
        {
            var existingMenuItem = this.Repositories.First(cr => cr.Id == message.RepositoryId);
            // This AutoMapper overload maps onto existingMenuItem, so the entry already in the
            // list is updated in place and keeps its position.
            var replacementMenuItem = _mapper.Map<SecretRepository, RepositoryViewModel>(_secretRepositoriesProvider.GetRepository(message.RepositoryId), existingMenuItem);
        }

        private void OnRepositoryDeletedMessage(RepositoryDeletedMessage message)
        {
            // A missing id is ignored, so a repeated delete message is harmless.
            var menuItem = this.Repositories.FirstOrDefault(mi => mi.Id == message.RepositoryId);
            if (menuItem != null)
            {
                this.Repositories.Remove(menuItem);

            }
        }

        private void UpdateSharedCommandState()
        {
           ConfigurationsCommand.RaiseCanExecuteChanged();
           GlobalSettingsCommand.RaiseCanExecuteChanged();

          
           FavoritesCommand.RaiseCanExecuteChanged();
           ConnectionsCommand.RaiseCanExecuteChanged();
           RecentCommand.RaiseCanExecuteChanged();
           SharedSecretsCommand.RaiseCanExecuteChanged();
           // Assumes SharedCommands was set before the first call.
           SharedCommands.UnlockApplicationCommand.RaiseCanExecuteChanged();
        }

        private int GetMenuIndex(RepositoryViewModel rm)
        {
            // Copies the list, adds the item, sorts with false before true on
            // IsSecretServerRepository and then by name, and returns its index there. Items B, D
            // (false) and S (true) plus new C (false) sort to B, C, D, S, giving index 1.
            var m = this.Repositories.ToList();
            m.Add(rm);
            m = m.OrderBy(x => x.IsSecretServerRepository).ThenBy(s => s.Name).ToList();

            return m.IndexOf(rm);
        }

        private async Task GoToFragment<TSender>() where TSender : IMvxViewModel<DummyRequest>
        {
            // The selection is published before navigation so menu listeners update even while
            // navigation is still in progress.
            _messenger.Publish(new MasterMenuItemSelectedMessage(this, null, typeof(TSender)));

            await _navigationService.Navigate<TSender>();
        }

        public override async void ViewAppearing()
        {
            // Only the first appearance navigates to the repositories view; _loaded is set once
            // that navigation completes.
            if (!_loaded)
            {
                await _navigationService.Navigate<RepositoriesViewModel>();
                _loaded = true;
            }
        }

        public override async void ViewAppeared()
        {
            // When the configuration is already unlocked, the list is loaded directly and the
            // loaded-message subscription is dropped. The unloaded handler restores that
            // subscription.
            if (_configurationManager.IsConfigurationUnlocked)
            {
                _messenger.Unsubscribe<LocalStorageLoadedMessage>(this._localStorateLoadedToken);

                await this.UnloadMenu();
            }
        }

        private List<RepositoryViewModel> GetSecretRepositories()
        {
            // Runs on the worker thread started in UnloadMenu; the mapped sequence is materialised
            // with ToList before it is returned.
            var repositories = _secretRepositoriesProvider.GetRepositories();
           
            return _mapper.Map<IEnumerable<SecretRepository>, IEnumerable<RepositoryViewModel>>(repositories).ToList();
        }
    }
}
