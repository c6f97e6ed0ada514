/*
 * Shows shared secrets as a paged, filterable, sortable list in an explorer tab built on
 * ExplorerViewModelBase. Each page comes from the shared-secrets provider, and the request's
 * offset is the number of rows already loaded, so repeated updates append further pages of 30. The
 * first page fills an empty collection, later pages are added to it, and the tab shows a no-secret
 * state when nothing is loaded. Double-clicking a repository or folder publishes a navigation
 * message instead of opening it here. Refresh empties the provider's cache before reloading.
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
    public class SharedSecretsViewModel : ExplorerViewModelBase
    {
        /// <summary>
        /// Source for every page this view loads, both through UpdateContent and through the base
        /// class's GetEntities.
        /// </summary>
        private readonly ISharedSecretsProvider _sharedSecretsProvider;
        public SharedSecretsViewModel(
            IMvxNavigationService navigationService, 
            ISecretServerSecretManager secretManager, 
            ISecretsGridMetadataProvider gridMetadataProvider,
            ISessionManager sessionManager, 
            IFavoriteSecretsProvider favoriteSecretsProvider,
            IExportImportLocalStorage exportImportLocalStorage,
            IMvxMessenger messenger, 
            IMapper mapper, 
            IAppWaitStateManager appWaitStateManager,
            ILocalization localization,
            IAppSettings appSettings,
            IErrorProcessingManager errorProcessingManager,
            IMvxLogProvider logProvider,
            ICopyPasteManager copyPasteManager,
            ISharedSecretsProvider sharedSecretsProvider,
            ISecretRepositoriesProvider repositoriesProvider,
            ILifetimeScope scope,
            ISecretGroupManager secretGroupManager) 
            :  base(
                navigationService,
                secretManager,
                gridMetadataProvider,
                sessionManager, 
                favoriteSecretsProvider, 
                exportImportLocalStorage, 
                messenger, 
                mapper,
                appWaitStateManager,
                errorProcessingManager,
                localization,
                logProvider.GetLogFor<FavoritesViewModel>(),
                copyPasteManager,
                appSettings, 
                scope,
                repositoriesProvider,
                secretGroupManager)
        {
            _sharedSecretsProvider = sharedSecretsProvider;

            // Both collections start empty, so the first UpdateContent takes the SetEntities
            // branch.
            Content = new MvxObservableCollection<RepositoryEntityViewModel>();
            FolderParents = new MvxObservableCollection<RepositoryEntityViewModel>();
        }

        public override TabModelImage? Image => TabModelImage.SharedSecrets;

        protected override async Task UpdateContent(bool clear = false)
        {
            IEnumerable<SecretRepositoryEntity> entities = null;
            if (clear) content.Clear();
            var itemsCount = 0;
            // The provider call runs off the calling thread; its results are copied into locals
            // and applied to view-model state only after the await returns.
            await Task.Run(async () =>
            {
                var entitiesResult = await _sharedSecretsProvider.GetSharedSecrets(CreateRequest(false)).ConfigureAwait(false);
                entities = entitiesResult.Entities;
                itemsCount = entitiesResult.TotalCount;
            });
            ItemsCount = itemsCount;

            // Projection is deferred, so view models are created only when SetEntities or
            // AddEntities enumerates them.
            var contentViewModels = entities.Select(e => ViewModelFromEntity(e));
            if (Content.Count == 0)
            {
                SetEntities(contentViewModels);
            }
            else
            {
                if (clear) content.Clear();
                AddEntities(contentViewModels);
            }
            // An empty result, including an empty first page, switches the view to its no-secret
            // state.
            ContentType = Content.Count > 0 ? ExplorerContentType.List : ExplorerContentType.NoSecret;
        }

        /// <summary>
        /// Passes the caller's request through unchanged, unlike UpdateContent, which builds its
        /// own request with CreateRequest.
        /// </summary>
        protected override async Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
        {
            return await _sharedSecretsProvider.GetSharedSecrets(request);
        }

        /// <summary>
        /// This view cannot reload to reveal a given entity; any call throws.
        /// </summary>
        protected override Task ReloadContentToShowEntity(SecretRepositoryEntity entity, bool clearSelection)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With reload false the offset is the current row count: if 30 rows are loaded, the next
        /// request asks for rows 30 to 59. With reload true it starts again at 0.
        /// </summary>
        protected GetEntitiesRequest CreateRequest(bool reload)
        {
            return new GetEntitiesRequest
            {
                Offset = reload ? 0 : Content.Count,
                PageSize = 30,
                FilterText = textForFiltering,
                SortColumn = sortColumn,
                SortDirection = sortDirection
            };
        }

        protected override Task FolderDoubleClick()
        {
            var repositoryId = default(string);
            var folderId = default(string);

            // A repository supplies only its own id and leaves the folder id null. Any other
            // selection publishes the message with both ids null.
            switch (selectedItem)
            {
                case RepositoryViewModel repository:
                    repositoryId = repository.Id;
                    break;
                case FolderViewModel folder:
                    repositoryId = folder.RepositoryId;
                    folderId = folder.Id;
                    break;
            }

            messenger.Publish(new NavigateToFolderMessage(this, repositoryId, folderId));
            // The work is synchronous, so a completed task is returned.
            return Task.FromResult(0);
        }

        protected override async void RefreshAction()
        {
            // Clearing the cache first makes the reload fetch fresh data rather than results the
            // provider has kept.
            await _sharedSecretsProvider.ClearCache(); 
            await UpdateContent(true);
        }
    }
}
