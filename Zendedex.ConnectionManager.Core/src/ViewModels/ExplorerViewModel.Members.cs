using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Members the explorer's pieces call under their own names and no piece declares; each is
    /// pointed at the member that does the work, or written from its callers.
    /// </summary>
    public partial class ExplorerViewModel
    {
        // the pieces' names for the explorer's fields and services
        private string _repositoryId => _selectedRepositoryId;
        private RepositoryViewModel selectedRepository => _repository;
        private RepositoryViewModel ParentRepository => _repository;
        private RepositoryEntityViewModel selectedEntity => selectedItem;
        private IConfigurationManager repositoryUnlockService => _configurationManager;
        private ExplorerViewModel UserInteraction => this;
        private ExplorerViewModel GridActionHandler => this;

        /// <summary>Set before a grid removal (false) or addition (true).</summary>
        private bool IsGridActionCombinationAdd { get; set; }

        /// <summary>Publishes a message on the explorer's messenger.</summary>
        private Task PublishAsync<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            messenger.Publish(message);
            return Task.CompletedTask;
        }

        private Task PublishMessage<TMessage>(TMessage message) where TMessage : MvxMessage => PublishAsync(message);

        /// <summary>Shows the user a message with its title and an OK button.</summary>
        private Task AlertAsync(string message, string title) => errorProcessingManager.DisplayAlert(title, message, "ok_button", null, null);

        /// <summary>Runs an action; cancellations end it silently, other failures are shown and logged.</summary>
        private async Task TryExecute(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.Error($"{ex}");
            }
        }

        /// <summary>Asks the repositories tree to open the node of the entity (its folder in its repository).</summary>
        private void ExpandTreeNodeForSelectedEntity(RepositoryEntityViewModel entity) =>
            messenger.Publish(new NavigateToFolderMessage(this, entity.RepositoryId, entity.Id));

        /// <summary>Shows the content of the entity (a folder) in the explorer.</summary>
        private Task FetchContentData(RepositoryEntityViewModel entity) =>
            SelectFolder(new RepositoryFolderSelectedMessage(this, entity.RepositoryId, entity.Id));

        /// <summary>Loads the repository (and the folder shown) again, e.g. after an unlock.</summary>
        private Task FetchRepositoryDataAsync(RepositoryViewModel repository) =>
            SelectFolder(new RepositoryFolderSelectedMessage(this, repository?.Id ?? _selectedRepositoryId, Folder?.Id, false, true));

        private Task OnRepositoryFolderSelected(RepositoryFolderSelectedMessage message) => SelectFolder(message);

        private Task SelectRepository(string repositoryId, string folderId) => LoadOrReconnectRepository(repositoryId, folderId);

        private Task LoadSecrets(CancellationToken loading) => LoadData(loading);

        private Task LoadContentViewAsyncInternal(string repositoryId) => LoadOrReconnectRepository(repositoryId);

        private Task LoadSearchContentViewAsyncInternal() => RefreshContentAsync(true);

        /// <summary>Stops the loading of the secrets of the previous selection; the token returned stops this one's.</summary>
        private CancellationToken CancelSecretsLoading()
        {
            var loading = new CancellationTokenSource();
            Interlocked.Exchange(ref _cancellCurrentRepositoriesLoading, loading).Cancel();
            return loading.Token;
        }

        /// <summary>Empties the list of secrets.</summary>
        private Task ClearSecrets()
        {
            Content?.Clear();
            ItemsCount = 0;
            return Task.CompletedTask;
        }

        /// <summary>The repositories (no repository open) or the current folder's entities, with the total count.</summary>
        private Task<Tuple<List<RepositoryEntityViewModel>, int>> GetData() => Repository == null ? GetRepositoriesData() : GetEntitiesData();

        private Task<Tuple<List<RepositoryEntityViewModel>, int>> SetRepositoryEntities() => GetData();

        private Task<Tuple<List<RepositoryEntityViewModel>, int>> GetRefreshResultAsync() => GetData();

        /// <summary>The favorites of all repositories, with their total count.</summary>
        private async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetCombinedResultAsync()
        {
            var result = await favoriteSecretsProvider.GetFavorites(CreateRequest()).ConfigureAwait(false);
            return new Tuple<List<RepositoryEntityViewModel>, int>(result.Entities.Select(e => ViewModelFromEntity(e)).ToList(), result.TotalCount);
        }

        /// <summary>Loads the connection types the secrets of a secret server repository use (the list's filter).</summary>
        private async Task LoadSecretReport()
        {
            if (Repository?.IsSecretServerRepository == true)
            {
                ConnectionTypes = await Repository.Adapter.GetEntitiesConnectionTypes();
            }
        }

        private Task<List<RepositoryEntityViewModel>> GetFolderParents() => GetParentFoldersFromTrailingFolder();

        private RepositoryEntityViewModel SelectSecretViewModel(SecretRepositoryEntity entity) => ViewModelFromEntity(entity);

        /// <summary>The grid offers to load more while fewer items are shown than the total.</summary>
        private void AddItemsLoadingMoreItemViewModel(int totalCount) => ItemsCount = totalCount;

        /// <summary>Tells the view the content changed: counts and commands follow it.</summary>
        private void RaiseContentChanged()
        {
            ItemsCount = content.Count;
            UpdateCommands();
        }

        /// <summary>Deletes the item through the content manager and takes it off the list.</summary>
        private async Task DeleteCommand(RepositoryEntityViewModel viewModel)
        {
            await ContentManager.DeleteItems(new List<SecretRepositoryEntity> { viewModel.Entity });
            Content.Remove(viewModel);
        }
    }
}
