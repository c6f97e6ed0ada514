/*
 * Resorts and reloads the explorer's content, and gathers the entities an operation should act on.
 * UpdateSorting stores the requested direction and column, then reloads through
 * UpdateContent(true) inside an app wait state. ReloadContent does the same with
 * UpdateContent(false) but returns early while a load is running. Both set the shared isLoading
 * flag before awaiting and clear it in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        protected virtual async void UpdateSorting(UpdateModelSortingRequest sortingRequest)
        {
            sortDirection = sortingRequest.SortDirection;
            NeedToSelectLoadingItems = false;
            // The column's UnequalName is mapped to its InternalName; sortColumn becomes null when
            // no column matches.
            sortColumn = MetadataProvider.AllColumns
                .FirstOrDefault(column => column.UnequalName == sortingRequest.SortColumn)
                ?.InternalName;

            isLoading = true;
            SelectedItem = null;

            try
            {
                using(await AppWaitState.CreateWaitState(appWaitStateManager))
                    await UpdateContent(true);
            }
            finally
            {
                // isLoading is cleared whether or not UpdateContent throws.
                isLoading = false;
            }
        }

        private async void ReloadContent()
        {
            // A reload requested during a sort or another reload is dropped, not queued.
            if(isLoading)
                return;

            isLoading = true;

            try
            {
                using(await AppWaitState.CreateWaitState(appWaitStateManager))
                    await UpdateContent(false);
            }
            finally
            {
                isLoading = false;
            }
        }

        protected virtual async Task<Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>> GetSelectedEntities()
        {
            var indexes = selectedItems;
            var isSelectedItemsEmpty = selectedItems.IsNullOrEmpty();
            List<SecretRepositoryEntity> foldersToUpdate;
            // The single selectedItem wins when the multi-selection is null or empty, or when
            // ignoreSelection is set.
            if(selectedItem != null && (isSelectedItemsEmpty || ignoreSelection))
            {
                indexes = new List<RepositoryEntityViewModel> { selectedItem };
                foldersToUpdate = new List<SecretRepositoryEntity> { selectedItem.Entity };
            }
            else if(needToSelectLoadingItems)
            {
                var request = CreateRequest();
                request.PageSize = GetAllItemsPageSize;
                foldersToUpdate = new List<SecretRepositoryEntity>();

                GetEntitiesResult getEntitiesResult;
                // Each page starts at the count gathered so far, and the loop stops on the first
                // empty page. With 250 entities and pages of 100, offsets are 0, 100, 200 and 250,
                // and the last page returns nothing.
                do
                {
                    request.Offset = foldersToUpdate.Count;
                    getEntitiesResult = await GetEntities(request).ConfigureAwait(false);
                    foldersToUpdate.AddRange(getEntitiesResult.Entities);
                }
                while(getEntitiesResult.Entities.Count > 0);

                // Non-folders are removed only after paging, so every offset counts entities of
                // all kinds.
                foldersToUpdate = foldersToUpdate.Where(entity => entity is SecretFolder).ToList();
            }
            else
                foldersToUpdate = isSelectedItemsEmpty ? new List<SecretRepositoryEntity>() : selectedItems.Select(item => item.Entity).ToList();

            // Outside the single-item branch, Item2 is selectedItems as it stands, which may be
            // null or empty.
            var result = new Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>(foldersToUpdate, indexes);

            return result;
        }
    }
}
