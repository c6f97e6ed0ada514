/*
 * Deletes the items returned by GetItemsForBulkCommand and collects matching secrets from the tree
 * structure, expanding folders into their contents. DeleteItems holds an app wait state while it
 * deletes through ContentManager, resets copy/paste state, updates the item count and view items,
 * clears the selection if needed, and may publish a completion message listing the deleted
 * folders. GetTreeViewItemsInSelectedFolder walks TreeItems' structure, filters secrets with a
 * predicate, and tells the user when nothing matched.
 */
using System;
using MvvmCross.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Contains explorer required display structures and logic
    /// </summary>
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        private async Task DeleteItems()
        {
            try
            {
                // The wait state is disposed when the using block ends, including when an
                // exception escapes to the catch blocks.
                using (var waitIndicator = await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    var itemsForCommand = await GetItemsForBulkCommand();

                    var toBeDeleted = itemsForCommand.Item1;
                    var itemViewModels = itemsForCommand.Item2;

                    await ContentManager.DeleteItems(toBeDeleted);

                    // If ContentManager.DeleteItems throws, this reset and all the view updates
                    // below are skipped.
                    await copyPasteManager.Reset();

                    // The count drops by the number of model items, e.g. deleting 3 items lowers
                    // ItemsCount by 3, whatever the number of view models.
                    ItemsCount -= toBeDeleted.Count;
                    itemViewModels.ForEach(RemoveViewItem);

                    // Selection is cleared by raising the interaction with null, only when the
                    // selected item was among those removed.
                    if (itemViewModels.Contains(selectedItem))
                    {
                        SelectItemInteraction.Raise(null);
                    }

                    NeedToSelectLoadingItems = false;

                    var message = new ExplorerBulkCommandCompletedMessage(this, Repository?.Id, ItemCommandType.Delete);

                    message.DeletedFolders = toBeDeleted.OfType<SecretFolder>().ToList();

                    // The message is published only when HasFolders reports true.
                    if (message.HasFolders)
                    {
                        messenger.Publish(message);
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                // Cancellation is caught above and ignored; any other exception is shown to the
                // user and then logged.
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);

                log.Error($"error during bulk delete execution. {ex}");
            }
        }

        private async Task<List<Secret>> GetTreeViewItemsInSelectedFolder(Func<Secret, bool> predicate)
        {
            using (var waitIndicator = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                var secrets = new List<Secret>();

                // After this ConfigureAwait(false), the rest of the method may run off the calling
                // thread.
                var items = await Task.Run(() => TreeItems.GetItemsStructure()).ConfigureAwait(false);
                foreach (var entity in items.Item1)
                {
                    if (entity is SecretFolder folder)
                    {
                        // ContentManager is used when set; otherwise a SecretServer repository
                        // gets the Secret Server manager and any other type gets the local one,
                        // both resolved from scope.
                        IRepositoryContentManager repositoryContentManager = 
                            ContentManager ??
                            (repositoriesProvider.GetRepository(folder.SecretRepositoryId).Type == 
                                Common.Constants.SecretRepositoryType.SecretServer ? 
                                (IRepositoryContentManager)scope.Resolve<ISecretServerRepositoryContentManager>() : 
                                scope.Resolve<ILocalRepositoryContentManager>());

                        secrets.AddRange((await repositoryContentManager.GetSecretsInFolder(folder).ConfigureAwait(false))
                            .Where(predicate));
                    }
                    else if (entity is Secret secret && predicate(secret))
                    {
                        secrets.Add(secret);
                    }
                }

                // An empty result shows a notification dialog but still returns the empty list.
                if(secrets.Count == 0)
                {
                    var noSecretsDialogResponse = await navigationService
                        .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                            new NotificationRequest(Resource.Messages.NoSecretsHaveBeenFoundAtTheSpecifiedPath, confirmButtonName: Resource.Notifications.Ok)).ConfigureAwait(false);

                }

                return secrets;
            }
        }
    }
}
