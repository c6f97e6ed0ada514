/*
 * Sets or clears the favorite flag on one item or on the current bulk selection through the
 * favorites provider, then maps the returned entities back onto the view models. All work runs
 * inside an app wait state; cancellations and unpublished connections are ignored, while other
 * errors are shown and logged.
 */
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        private async Task ChangeFavoriteAsync(RepositoryEntityViewModel item, bool isFavorite)
        {
            try
            {
                using (var appWaitState = await Utils.AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    // A non-null item wins; otherwise the bulk path runs only if something is
                    // selected or loading items are to be selected.
                    if (item != null)
                    {
                        SecretRepositoryEntity entity = null;
                        // The returned entity, not the mapped input, is copied back onto the item.
                        await Task.Run(async () => entity = await favoriteSecretsProvider.Favorite(mapper.Map<SecretRepositoryEntity>(item), isFavorite));
                        mapper.Map(entity, item);
                    }
                    else if (needToSelectLoadingItems || (selectedItems?.Count > 0) || selectedItem != null)
                    {
                        var segment = await GetItemsForBulkCommand();
                        IEnumerable<SecretRepositoryEntity> entities = null;
                        await Task.Run(async () => entities = await favoriteSecretsProvider.Favorite(segment.Item1, isFavorite).ConfigureAwait(false));
                        var secretRepositoryEntities = entities.ToList();
                        // Results pair with view models by index, so the provider must keep input
                        // order and count.
                        for (var i = 0; i < segment.Item2.Count; i++)
                        {
                            mapper.Map(secretRepositoryEntities[i], segment.Item2[i]);
                        }
                    }

                    // Refreshes available actions once favorite state changes.
                    UpdatePossibilities();
                }
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.Error($"Change favorite state error: {ex}");
            }
        }
    }
}
