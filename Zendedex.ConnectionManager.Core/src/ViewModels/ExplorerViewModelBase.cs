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
using System.Threading.Tasks;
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

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// Gets the page size.
        /// </summary>
        protected const int PageSize = 30;

        /// <summary>
        /// Gets the get all items page size.
        /// </summary>
        protected const int GetAllItemsPageSize = 1000;

        /// <summary>
        /// The default sort column
        /// </summary>
        protected const string DefaultSortColumn = "Name";

        /// <summary>
        /// The default sort direction
        /// </summary>
        protected const ListSortDirection DefaultSortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// The logger
        /// </summary>
        protected readonly IMvxLog log;

        /// <summary>
        /// The messenger
        /// </summary>
        protected readonly IMvxMessenger messenger;

        /// <summary>
        /// The localizer
        /// </summary>
        private readonly ILocalization localizer;

        /// <summary>
        /// The session manager
        /// </summary>
        private readonly ISessionManager sessionManager;

        /// <summary>
        /// The navigation service
        /// </summary>
        protected readonly IMvxNavigationService navigationService;

        /// <summary>
        /// The secret manager
        /// </summary>
        protected readonly ISecretServerSecretManager secretManager;

        /// <summary>
        /// The application wait state manager
        /// </summary>
        protected readonly IAppWaitStateManager appWaitStateManager;

        /// <summary>
        /// The error processing manager
        /// </summary>
        protected readonly IErrorProcessingManager errorProcessingManager;

        /// <summary>
        /// The favorite secrets provider
        /// </summary>
        protected readonly IFavoriteSecretsProvider favoriteSecretsProvider;

        /// <summary>
        /// The secrets grid metadata provider
        /// </summary>
        public readonly ISecretsGridMetadataProvider MetadataProvider;

        /// <summary>
        /// The copy paste manager
        /// </summary>
        protected readonly ICopyPasteManager copyPasteManager;

        /// <summary>
        /// The scope
        /// </summary>
        protected readonly ILifetimeScope scope;

        /// <summary>
        /// The repositories provider
        /// </summary>
        protected readonly ISecretRepositoriesProvider repositoriesProvider;

        /// <summary>
        /// The secret group manager
        /// </summary>
        private readonly ISecretGroupManager secretGroupManager;

        /// <summary>
        /// The is loading
        /// </summary>
        protected bool isLoading;

        /// <summary>
        /// The need to select loading items
        /// </summary>
        protected bool needToSelectLoadingItems;

        /// <summary>
        /// The ignore selection
        /// </summary>
        protected bool ignoreSelection;

        /// <summary>
        /// The tool visibility
        /// </summary>
        private ToolbarCommandsVisibility toolVisibility;

        /// <summary>
        /// The selection state
        /// </summary>
        private SelectionState selectionState;

        /// <summary>
        /// The total count
        /// </summary>
        private int totalCount;

        /// <summary>
        /// The mapper
        /// </summary>
        protected IMapper mapper;

        /// <summary>
        /// The sort column
        /// </summary>
        protected string sortColumn;

        /// <summary>
        /// The application settings
        /// </summary>
        private IAppSettings appSettings;

        /// <summary>
        /// The item double click flag (safety to prevent clicking again while the double click event is fired)
        /// </summary>
        protected volatile int itemClickFlag;

        /// <summary>
        /// The folder double click flag (safety to prevent clicking again while the double click event is fired)
        /// </summary>
        protected volatile int folderClickFlag;

        /// <summary>
        /// The folder selected flag (safeguard against processing subsequent selection events when we only want to react to the first one)
        /// </summary>
        protected volatile int folderSelectedFlag;

        /// <summary>
        /// The selected secret
        /// </summary>
        protected SecretViewModel selectedSecret;

        /// <summary>
        /// The selected folder
        /// </summary>
        protected FolderViewModel selectedFolder;

        /// <summary>
        /// The sort direction
        /// </summary>
        protected ListSortDirection sortDirection;

        /// <summary>
        /// The selected item
        /// </summary>
        protected RepositoryEntityViewModel selectedItem;

        /// <summary>
        /// The rows
        /// </summary>
        private MvxObservableCollection<RepositoryEntityViewModel> rows;

        /// <summary>
        /// The content
        /// </summary>
        protected MvxObservableCollection<RepositoryEntityViewModel> content;

        /// <summary>
        /// The selected items
        /// </summary>
        protected List<RepositoryEntityViewModel> selectedItems;

        /// <summary>
        /// The current page
        /// </summary>
        private int currentPage;

        /// <summary>
        /// Handles a folder double click.
        /// </summary>
        /// <returns></returns>
        protected abstract Task FolderDoubleClick();

        /// <summary>
        /// Updates the content.
        /// </summary>
        /// <param name="clear">if set to <c>true</c> the content is cleared first.</param>
        /// <returns></returns>
        protected abstract Task UpdateContent(bool clear = false);

        /// <summary>
        /// Gets the entities for the specified request.
        /// </summary>
        /// <param name="request">The get entities request.</param>
        /// <returns></returns>
        protected abstract Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request);
        /// <summary>
        /// Each derived screen reloads its own content so that the given entity is shown, since
        /// only the screen knows where that entity lives in its list. The selection is cleared by
        /// default; pass false for clearSelection to keep the current selection through the reload.
        /// </summary>
        protected abstract Task ReloadContentToShowEntity(SecretRepositoryEntity entity, bool clearSelection = true);
    }
}
