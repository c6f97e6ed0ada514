/*
 * Sets or clears the favorite flag on selected secrets through the favorites service while an app
 * wait state is shown, then maps the returned entities back onto the displayed items and refreshes
 * what commands are possible. A single selection with loaded details goes alone; otherwise the
 * bulk selection is sent as one batch. Cancellation and unpublished-connection exceptions are
 * ignored, and any other failure is shown to the user and logged.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Entry point into the core view model. Holds all added repositories, handles favoriting and related commands
    /// </summary>
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Always passes true, so this entry point only marks secrets as favorites.
        /// </summary>
        private async void Favorites()
        {
            await Favorite(true);
        }

        private async Task Favorite(bool isFavorite)
        {
            try
            {

                // The wait state is disposed when the using block ends, including when an
                // exception leaves it.
                using (await AppWaitState.CreateWaitState(_messenger))
                {
                    if (IsSingleSelection && SelectedItemDetails != null)
                    {
                        SecretRepositoryEntity secretRepositoryEntity = null;

                        // The service call runs on a thread-pool thread, and the local is read
                        // only after the await completes.
                        await Task.Run(async () => secretRepositoryEntity = await _favoriteSecrets.Favorite(SelectedItemDetails.Entity, isFavorite));

                        _mapper.Map(secretRepositoryEntity, SelectedItemDetails);
                    }
                    else if (Repositories?.Count > 0)
                    {
                        //Get the list of selected repository items in order to interact with the server
                        var selectedSecrets = GetItemsForBulkCommand();
                        IEnumerable<SecretRepositoryEntity> resultList = null;

                        // Both branches make the same call, passing a flag equal to isFavorite.
                        await Task.Run(async () => resultList = await (isFavorite
                                ? _favoriteSecrets.Favorite(selectedSecrets.Item1, true)
                                : _favoriteSecrets.Favorite(selectedSecrets.Item1, false)).ConfigureAwait(false));

                        var repositoryEntities = resultList.ToList();

                        // Results are matched by index, so the service must return entities in the
                        // same order as Item2 and at least as many.
                        for (int i = 0; i < selectedSecrets.Item2.Count; i++)
                        {
                            _mapper.Map(repositoryEntities[i], selectedSecrets.Item2[i]);
                        }
                    }

                    // Runs after either branch, and also when neither branch applies.
                    UpdatePossibilities();
                }
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception e)
            {
                await _dialogService.ShowErrorMessageToUser(e.Message);
                _logger.Error($"Error during execution of RepositoriesViewModel.Favorites {e}");
            }
        }
    }
}
