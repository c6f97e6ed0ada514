/*
 * Shows favorite secrets as a paged explorer table, loading pages from the favorite secrets
 * provider and wrapping each entity in a row view model. UpdateContent either rebuilds the table
 * or appends the next page, using CreateRequest to work out the offset. ReloadContentToShowEntity
 * reloads from offset zero and asks the view to select one entity. Refresh clears the provider's
 * cache before a full rebuild, and MoveToSelectedAction calls Favorite for each given row and
 * reloads after each. Double-clicking a repository or folder publishes a NavigateToFolderMessage
 * instead of opening it here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Autofac;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Represents a view model for the favorite secrets explorer page.
    /// </summary>
    public class FavoritesViewModel : ExplorerViewModelBase
    {
        /// <param name="scope">The <see cref="ILifetimeScope" /> instance.</param>
        /// <param name="repositoriesProvider">The <see cref="ISecretRepositoriesProvider" /> instance.</param>
        /// <param name="secretGroupManager">The <see cref="ISecretGroupManager" /> instance.</param>
        public FavoritesViewModel(
            IMvxNavigationService navigationService, ISecretServerSecretManager secretManager,
            ISecretsGridMetadataProvider gridMetadataProvider, ISessionManager sessionManager,
            IFavoriteSecretsProvider favoriteSecretsProvider, IExportImportLocalStorage exportImportLocalStorage,
            IMvxMessenger messenger, IMapper mapper, IAppWaitStateManager appWaitStateManager,
            ILocalization localization, IAppSettings appSettings, IErrorProcessingManager errorProcessingManager,
            IMvxLogProvider logProvider, ICopyPasteManager copyPasteManager,
            ILifetimeScope scope, ISecretRepositoriesProvider repositoriesProvider,
            ISecretGroupManager secretGroupManager) :
            base(navigationService, secretManager, gridMetadataProvider, sessionManager,
                favoriteSecretsProvider, exportImportLocalStorage, messenger, mapper, appWaitStateManager,
                errorProcessingManager, localization, logProvider.GetLogFor<FavoritesViewModel>(),
                copyPasteManager, appSettings, scope, repositoriesProvider, secretGroupManager)
        {
            // Content must exist before Initialize runs UpdateContent, which reads Content.Count.
            Content = new MvxObservableCollection<RepositoryEntityViewModel>();
            MoveToSelectedCommand = new MvvmCross.Commands.MvxCommand<object>(MoveToSelectedAction);
            FolderParents = new MvvmCross.ViewModels.MvxObservableCollection<RepositoryEntityViewModel>();
        }

        public override TabModelImage? Image => TabModelImage.Favorites;

        /// <summary>The page opens with the first page of the favorites.</summary>
        public override Task Initialize() => UpdateContent(true);

        /// <summary>
        /// With clear, the table is rebuilt from an empty Content; without it, the next page is
        /// appended. ItemsCount is the provider's total plus the non-favorite rows still shown. For
        /// example, 30 rows with 2 non-favorite and a total of 50 give ItemsCount 52 and a request
        /// offset of 28.
        /// </summary>
        protected override async Task UpdateContent(bool clear = false)
        {
            var me = this;
            // Non-favorite rows that are still shown keep counting toward ItemsCount, unless the
            // content is cleared.
            var previousItemsCount = clear ? 0 : Content.Count(r => r.IsFavorite == false);
            IEnumerable<SecretRepositoryEntity> entities = null;

            if (clear)
            {
                Content.Clear();
            }

            var totalCount = 0;

            // The provider call runs inside Task.Run. Its results go into locals and are applied
            // to Content only after the outer await returns.
            await Task.Run(async () =>
            {
                var result = await favoriteSecretsProvider.GetFavorites(CreateRequest(false)).ConfigureAwait(false);
                entities = result.Entities;
                totalCount = result.TotalCount;
            });

            me.ItemsCount = totalCount + previousItemsCount;

            // Select is lazy, so the view models are created when SetEntities or AddEntities
            // enumerates the sequence.
            var newContent = entities.Select(ViewModelFromEntity);

            // An empty Content is replaced with SetEntities. Otherwise the new page is appended
            // with AddEntities.
            if (me.Content.Count == 0)
            {
                me.SetEntities(newContent);
            }
            else
            {
                // Content was already cleared before the fetch, so this only removes rows that
                // appeared during the await.
                if (clear)
                {
                    me.Content.Clear();
                }

                me.AddEntities(newContent);
            }

            // An empty result switches the page to the no-results view.
            me.ContentType = me.Content.Count != 0
                ? ExplorerContentType.Table
                : ExplorerContentType.NoResults;
        }

        protected override async Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
        {
            return await favoriteSecretsProvider.GetFavorites(request);
        }

        /// <summary>
        /// Fetches only the first page of 30 and replaces Content with it. The target is found by
        /// matching Id, so an entity outside that page is not selected. ItemsCount becomes the
        /// provider total alone.
        /// </summary>
        protected override async Task ReloadContentToShowEntity(SecretRepositoryEntity entity, bool clearSelection = true)
        {
            var request = CreateRequest(true);
            RepositoryEntityViewModel entityToSelect = null;

            if (clearSelection)
            {
                NeedToSelectLoadingItems = false;
            }

            var entities = await favoriteSecretsProvider.GetFavorites(request);

            SetEntities(entities.Entities.Select(ce =>
            {
                var entityViewModel = ViewModelFromEntity(ce);
                if (entityViewModel.Id == entity.Id)
                {
                    entityToSelect = entityViewModel;
                }

                return entityViewModel;
            }));

            ItemsCount = entities.TotalCount;

            // Selection is raised only when clearSelection is set and the entity was in the
            // reloaded page.
            if (clearSelection && entityToSelect != null)
            {
                // need to select the appropriate SecretSummary in Content
                SelectItemInteraction.Raise(entityToSelect);
            }
        }

        /// <summary>
        /// Non-favorite rows are left out of the offset, because they are not part of the
        /// provider's favorites list. For example, 30 shown rows with 3 non-favorite give offset
        /// 27. A reload always starts at offset 0. The page size is fixed at 30, and the filter and
        /// sort come from the explorer's current fields.
        /// </summary>
        protected GetEntitiesRequest CreateRequest(bool reload)
        {
            var itemsCount = reload
                ? 0
                : Content.Count(r => r.IsFavorite == false);

            var request = new GetEntitiesRequest
            {
                Offset = reload ? 0 : Content.Count - itemsCount,
                PageSize = 30,
                FilterText = textForFiltering,
                SortColumn = sortColumn,
                SortDirection = sortDirection
            };
            return request;
        }

        /// <summary>
        /// If the selection is neither a repository nor a folder, the message is still published,
        /// with both ids null. The method completes synchronously.
        /// </summary>
        protected override Task FolderDoubleClick()
        {
            string repositoryId = null;
            string folderId = null;

            if (selectedItem is RepositoryViewModel repository)
            {
                repositoryId = repository.Id;
            }
            else if (selectedItem is FolderViewModel folder)
            {
                repositoryId = folder.RepositoryId;
                folderId = folder.Id;
            }

            messenger.Publish(new NavigateToFolderMessage(this, repositoryId, folderId));

            return Task.FromResult(0);
        }

        /// <summary>
        /// Clears the provider's cache first, then rebuilds Content from offset zero.
        /// </summary>
        protected override async void RefreshAction()
        {
            await favoriteSecretsProvider.ClearCache();
            await UpdateContent(true);
        }

        /// <summary>
        /// Accepts a single row or a List of rows, and any other argument does nothing. List rows
        /// are handled one at a time, with a full reload after each, so the last selection raised
        /// belongs to the last row.
        /// </summary>
        public async void MoveToSelectedAction(object content)
        {
            if (content is RepositoryEntityViewModel item)
            {
                await Favorite(item, true);
                await ReloadContentToShowEntity(item.Entity);
            }

            if (content is List<RepositoryEntityViewModel> items)
            {
                foreach (var currentItem in items)
                {
                    await Favorite(currentItem, true);
                    await ReloadContentToShowEntity(currentItem.Entity);
                }
            }
        }
    }
}
