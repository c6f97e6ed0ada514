/*
 * Builds one page of explorer items and sets the view state from it. Two page fetchers, one for
 * repositories and one for the entities of the current repository, each return a page of items
 * plus the total count. LoadData does all fetching on a background task: connection types first
 * (for Secret Server repositories only), then the page through GetData, then the folder parents.
 * It assigns ItemsCount, FolderParents and the entities only after that task ends and the token is
 * still live.
 */
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        #region RepositoriesData

        private async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetRepositoriesData()
        {
            // The offset is the count already in Content, so with 30 items loaded this asks for
            // the 30 items starting at index 30.
            var request = new GetRepositoriesRequest
            {
                Offset = Content.Count,
                PageSize = 30,
                FilterText = textForFiltering,
                SortColumn = sortColumn,
                SortDirection = sortDirection
            };

            var repositories = await repositoriesProvider.GetRepositories(request).ConfigureAwait(false);

            // Repositories are mapped to RepositoryViewModel, then listed as the base type so both
            // fetchers return the same tuple.
            var mapResult = mapper.Map<IEnumerable<SecretRepository>, IEnumerable<RepositoryViewModel>>(repositories.Repositories).ToList<RepositoryEntityViewModel>();

            return new Tuple<List<RepositoryEntityViewModel>, int>(mapResult, repositories.TotalCount);
        }
        #endregion

        #region EntitiesData

        private async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetEntitiesData()
        {
            var request = CreateRequest();

            var result = await Repository.Adapter.GetEntities(request).ConfigureAwait(false);

            // The total count comes from the adapter, not from the page size, so ItemsCount can
            // exceed the items loaded.
            return new Tuple<List<RepositoryEntityViewModel>, int>(result.Entities.Select(SelectSecretViewModel).ToList(), result.TotalCount);
        }     
        #endregion

        /// <summary>
        /// Loads in the background and assigns view state only after the background work ends, so
        /// the page items, parent path and count are all set together; a load that a later
        /// selection stopped assigns nothing.
        /// </summary>
        private async Task LoadData(CancellationToken loading)
        {
            // Filled inside the background lambda and read after the await, so nothing is assigned
            // from a partial load.
            List<RepositoryEntityViewModel> entities = null;
            List<RepositoryEntityViewModel> parents = null;
            List<SecretRepositoryEntityConnectionType> data = null;
            int totalCount = 0;

            await Task.Run(async () =>
            {
                if (Repository.IsSecretServerRepository)
                {
                    data = await Repository.Adapter.GetEntitiesConnectionTypes().ConfigureAwait(false);

                    if (data != null)
                    {
                        // The first type becomes current before the change is raised. A null
                        // result keeps the previous connection types.
                        _currentSecretRepositoryEntityConnectionType = data.FirstOrDefault();
                        await RaisePropertyChanged(nameof(CurrentConnectionType));
                        ConnectionTypes = data;
                    }
                }

                var result = await GetData().ConfigureAwait(false);
                entities = result.Item1;
                totalCount = result.Item2;

                parents = await GetFolderParents().ConfigureAwait(false);
            }, loading);

            // The token given to Task.Run only stops the task from starting, so this check also
            // catches a cancel that came during the fetches.
            loading.ThrowIfCancellationRequested();

            ItemsCount = totalCount;
            FolderParents = new MvxObservableCollection<RepositoryEntityViewModel>(parents);
            SetEntities(entities);
        }
    }
}
