/*
 * Moves secret repository entities into a target folder and duplicates a selected secret. Both run
 * under an app wait state, and any exception is shown to the user as its message. A move gathers
 * entities from one view model or a list, runs the content manager's move on a worker thread and
 * refreshes this explorer as needed. It then publishes a cut-completed message when folders were
 * involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Services;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        private async void OnMoveItems(object items)
        {
            try
            {
                // Items of any other type leave this list empty, so nothing is moved, reloaded or
                // published.
                var sourceEntities = new List<SecretRepositoryEntity>();

                if (items is RepositoryEntityViewModel entityViewModel)
                {
                    sourceEntities.Add(entityViewModel.Entity);
                }
                else if (items is List<RepositoryEntityViewModel> entityViewModels)
                {
                    sourceEntities.AddRange(entityViewModels.Select(x => x.Entity));
                }

                if (sourceEntities.Any())
                {
                    using (await AppWaitState.CreateWaitState(appWaitStateManager))
                    {
                        // The selected folder is the move target; otherwise the displayed folder
                        // is used, and if that is null a null SecretFolder is passed.
                        var folder = selectedItem as FolderViewModel ?? Folder;

                        // The result is materialized with ToList because it is enumerated again
                        // when the message is built.
                        var movedEntities = (await Task.Run(() => contentManager.MoveItems(folder?.SecretFolder, sourceEntities))).ToList();

                        if (folder == this.Folder)
                        {
                            // Entities with a parent folder sort first, then by descending name.
                            // For example, root item A and child items B and C give C, which is
                            // scrolled into view after the reload.
                            var shiftEntity = movedEntities.OrderBy(x => x.ParentFolderId == null).ThenByDescending(c => c.Name)
                                .FirstOrDefault();
                            await ReloadContentToShowEntity(shiftEntity, true);
                        }
                        else if (this.Folder == null || sourceEntities.Any(x => x.FullPath.StartsWith(this.Folder.FullPath)))
                        {
                            // A source under the displayed folder, or no displayed folder, forces
                            // a full rebuild; isLoading is cleared again in finally.
                            isLoading = true;
                            Content.Clear();
                            await UpdateContent(false);
                        }

                        var message = new ExplorerBulkCommandCompletedMessage(this, repositoryViewModel.Id, ItemCommandType.Cut);

                        // Source folders count as deleted and their moved results as added, and
                        // the message is only published when HasFolders is true.
                        message.DeletedFolders = sourceEntities.OfType<SecretFolder>().ToList();
                        message.AddedOrUpdatedFolders = movedEntities.OfType<SecretFolder>().ToList();

                        if (message.HasFolders)
                        {
                            this.messenger.Publish(message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
            finally
            {
                isLoading = false;
            }
        }

        protected async void OnDuplicateItem()
        {
            try
            {
                var repository = this.repositoryViewModel;
                var folderViewModel = selectedItem as FolderViewModel;

                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    // Only a selected secret is duplicated; any other selection just opens and
                    // closes the wait state.
                    switch (selectedItem)
                    {
                        case SecretViewModel secretViewModel:
                            {
                                var duplicatedSecret = await ContentManager.DuplicateSecret(secretViewModel.Secret);

                                await ReloadContentToShowEntity(duplicatedSecret, true);

                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
        }
    }
}
