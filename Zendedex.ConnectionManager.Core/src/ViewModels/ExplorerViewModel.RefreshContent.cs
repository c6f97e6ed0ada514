using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        /// <summary>
        /// Refreshes the content asynchronous.
        /// </summary>
        /// <param name="areChangesFromSearch">if set to <c>true</c> [are changes from search].</param>
        /// <returns></returns>
        public async Task RefreshContentAsync(bool areChangesFromSearch)
        {
            //save selected items
            List<RepositoryEntityViewModel> selectedItems = null;

            //clear old items
            if (areChangesFromSearch) Content.Clear();

            //save total count
            var itemsCount = 0;

            // The work runs on a thread-pool thread, so the results are copied into locals and
            // only assigned to ItemsCount and Content after the await returns.
            await Task.Run(async () =>
            {
                // The repository is only read when it is neither locked nor unlocking. Otherwise
                // Favorites falls back to the combined result. Any other content type leaves the
                // count at 0 and adds no items.
                if (Repository != null && !Repository.IsLocked && !Repository.IsUnlocking)
                {
                    //get refresh result
                    var refreshResult = await GetRefreshResultAsync().ConfigureAwait(false);

                    //save result
                    selectedItems = refreshResult.Item1;
                    // The count is stored separately because it can differ from the number of
                    // returned items.
                    itemsCount = refreshResult.Item2;
                }
                //combine result
                else if (ContentType == ExplorerContentType.Favorites)
                {
                    //get refresh result
                    var refreshResult = await GetCombinedResultAsync().ConfigureAwait(false);

                    //save result
                    selectedItems = refreshResult.Item1;
                    itemsCount = refreshResult.Item2;
                }
            });

            //set new items
            ItemsCount = itemsCount;

            // The content is cleared again after the await, so anything added to it while the
            // background work ran is dropped before the new items go in.
            if (areChangesFromSearch) Content.Clear();

            // If neither branch ran, selectedItems stays null and the content is left unchanged,
            // which is empty after a search.
            if (selectedItems != null) AddEntities(selectedItems);
        }

        /// <summary>
        ///     Gets the entities asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private async Task<GetEntitiesResult> GetEntitiesAsync(GetEntitiesRequest request)
        {
            //get result
            return await Repository.Adapter.GetEntities(request);
        }

        /// <summary>
        ///     Refreshes the content.
        /// </summary>
        /// <param name="scrollTo">The scroll to.</param>
        /// <param name="selectScrollTo">if set to <c>true</c> the matched item gets selected.</param>
        /// <returns></returns>
        public async Task RefreshContentAsync(SecretRepositoryEntity scrollTo, bool selectScrollTo)
        {
            //create request
            var request = CreateRequest();
            // scrollTo may be null. In that case no item matches and no selection is raised.
            request.ScrollToEntity = scrollTo;

            //if scrollTo select parent it
            if (selectScrollTo) NeedToSelectLoadingItems = false;

            //save scrollTo matched item
            RepositoryEntityViewModel itemToScroll = null;

            //get result
            var result = await Repository.Adapter.GetEntities(request);

            //save total count
            ItemsCount = result.TotalCount;

            //select all previous selected entities
            var multiSelectedIds = Content.Where(c => c.IsMultiSelected).Select(c => c.Id).ToList();
            //set entities in repository
            SetEntities(result.Entities.Select(e =>
            {
                // This projection is lazy, so itemToScroll is only set once SetEntities enumerates
                // it. multiSelectedIds has to be captured before SetEntities replaces the content,
                // or the earlier selections would be lost.
                var newEntityModel = ViewModelFromEntity(e);
                //select matched
                if (newEntityModel.Id == scrollTo?.Id)
                    itemToScroll = newEntityModel;
                //select all previous selected entities
                if (multiSelectedIds.Contains(newEntityModel.Id)) newEntityModel.IsMultiSelected = true;
                // Ids are compared rather than references, because each refresh builds new view
                // models.
                return newEntityModel;
            }));

            //notify if match found
            if (selectScrollTo && itemToScroll != null)
                SelectItemInteraction.Raise(itemToScroll);
        }
    }
}
