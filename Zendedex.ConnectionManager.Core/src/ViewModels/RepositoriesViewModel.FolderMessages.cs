/*
 * Updates the repository tree in _repositories when messenger notifications arrive about explorer
 * folders and local storage. A created folder is fetched and added to its repository. A renamed
 * folder's tree is reloaded, then either added or merged into the existing view model. Navigation
 * selects the matching folder view model and raises the tree-selection interaction. Each folder
 * handler ignores cancellation and shows any other exception to the user as an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// This handler is async void, so an exception that escaped it could not be awaited by the
        /// caller; the try block catches every failure here.
        /// </summary>
        private  async void CreateAndAddFolder(ExplorerFolderCreatedMessage message)
        {
            try
            {
                var repository = _repositories[message.RepositoryId];
                var folder = await repository.GetFolderFormRepository(message.FolderId);

                repository.UpdateModelByAddingFolder(folder);

            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                await DialogService.ShowErrorMessageToUser(e.Message);
            }
        }

        private  async void CreateAndUpdateFolder(ExplorerFolderRenamedMessage message)
        {
            try
            {
                var repository = _repositories[message.RepositoryId];

                FolderViewModel folderVm = null;

                var added = repository.TryGetFolderViewModel(message.FolderId, out var existing);

               // Task.Run keeps the folder-tree load off the thread that delivered the message.
               var folder = await Task.Run(async () => folderVm = await repository.LoadFolderTreeFromRepository(message.FolderId));

                // A folder not yet in the tree is added; one already present is updated in place
                // from the reloaded data.
                if (existing == null)
                {
                    repository.UpdateModelByAddingFolder(folder);
                }
                else
                {
                    repository.UpdateModelByUpdatingFolder(existing,folder);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                await DialogService.ShowErrorMessageToUser(e.Message);
            }
        }

        private async void NavigateToFolder(NavigateToFolderMessage message)
        {
           try
           {

               var repository = _repositories[message.RepositoryId];

               var folderVm = repository.GetFolderViewModel(message.FolderId);
            
               SelectedViewModel = folderVm;
               // The view selects the node (its parents expanded), and its selection opens the explorer there.
               OnSelectTreeViewNodeInteractionResult(folderVm);

           }
           catch (OperationCanceledException)
           {
           }
           catch (Exception e)
           {
               await DialogService.ShowErrorMessageToUser(e.Message);
           }
       }


        private async void SetSelectedRepositoryBasedOnStorageConfiguration(LocalStorageLoadedMessage msg)
        {
            // The locked flag is cleared before the refresh is awaited, so it is already false
            // while the repositories reload.
            IsAppInLockedMode = false;
            await RefreshRepositories();
        }

    }
}
