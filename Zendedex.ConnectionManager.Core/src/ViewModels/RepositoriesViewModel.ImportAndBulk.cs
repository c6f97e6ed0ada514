/*
 * Refreshes the repository tree after an import or a bulk explorer command finishes, and starts
 * file imports for the selected folder. Import and bulk completion messages carry a repository id
 * that picks the repository view model to update. Each affected folder is reloaded from the
 * repository and either merged into an existing node or added as a new one. After an import, the
 * imported folder (or else the repository node) is selected and its expansion tracked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.JsonLocalization;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Services.Interfaces;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        private async void OnImportCompleted(ImportCompletedMessage obj)
        {
            // The indexer throws if the message names a repository that has no view model
            // registered.
            var repositoryViewModel = _repositoryViewModels[obj.RepositoryId];

            FolderViewModel addedFolderViewModel = null;
            // A null folder id means selection falls back to the repository node.
            if (obj.FolderId != null)
            {
                addedFolderViewModel = repositoryViewModel.GetFolderViewModel(obj.FolderId);
            }

            // Only folders from the import result are reloaded; other imported items are not
            // looked up here.
            var folders = obj.ImportResult.Where(it => it is SecretFolder).ToList();
            foreach (var folder in folders)
            {
                var  exists = repositoryViewModel.TryGetFolderViewModel(folder.Id, out var folderViewModel);

                // Load the tree
                var newFolder  = await repositoryViewModel.LoadFolderTreeFromRepository(folder.Id);
                // A found view model means the folder is already in the tree, so it is updated in
                // place rather than added twice.
                if (folderViewModel != null)
                {
                    repositoryViewModel.UpdateModelByUpdatingFolder(folderViewModel, newFolder);
                }
                else
                {
                    repositoryViewModel.UpdateModelByAddingFolder(newFolder);
                }
            }

            if (addedFolderViewModel != null)
            {
                // Selection is set before the interaction handler and expansion tracking run for
                // the same node.
                SetSelectedItem(addedFolderViewModel);
                OnSelectTreeViewNodeInteractionResult(addedFolderViewModel);
                await TrackNodeExpansion(addedFolderViewModel, false);

            }
            else
            {
                SetSelectedItem(repositoryViewModel);
                OnSelectTreeViewNodeInteractionResult(repositoryViewModel);
                await TrackNodeExpansion(repositoryViewModel, false);
            }
        }

        private async void OnExplorerBulkCommandCompleted(ExplorerBulkCommandCompletedMessage result)
        {
            await UpdateTreeAfterBulkCommand(result);
        }

        /// <summary>
        /// Copy only reloads targets, Delete only removes, and Cut does both; any other command
        /// type leaves the tree unchanged.
        /// </summary>
        private async Task UpdateTreeAfterBulkCommand(ExplorerBulkCommandCompletedMessage result)
        {
            var repositoryViewModel = _repositoryViewModels[result.RepositoryId];

            switch (result.CommandType)
            {
                case ItemCommandType.Delete:
                    result.DeletedFolders.ForEach(f => repositoryViewModel.UpdateModelByDeletingFolder(f.Id));
                    break;
                case ItemCommandType.Copy:
                    foreach (var addedOrUpdatedFolder in result.AddedOrUpdatedFolders)
                    {
                        await ReloadFolderToUpdateRepositoryViewModel(repositoryViewModel, addedOrUpdatedFolder);
                    }
                    break;
                case ItemCommandType.Cut:
                    // Removal by id runs before the reloads, so removed folders are cleared from
                    // the tree before the added or updated ones are loaded.
                    result.DeletedFolders.ForEach(f => repositoryViewModel.UpdateModelByDeletingFolder(f.Id));
                    foreach (var addedOrUpdatedFolder in result.AddedOrUpdatedFolders)
                    {
                        await ReloadFolderToUpdateRepositoryViewModel(repositoryViewModel, addedOrUpdatedFolder);
                    }

                    break;
                default:
                    break;
            }
        }

        private async Task ContentManagerOnImportFileRequested(ImportFileType fileType)
        {
            try
            {
                // Passes null to the import when nothing or a non-folder item is selected.
                var folderViewModel = SelectedItem as FolderViewModel;
                // Disposing the wait state ends it even when the import throws.
                using (await AppWaitState.CreateWaitState(AppState))
                {
                    await ContentManager.ImportFile(folderViewModel?.SecretFolder, fileType);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await _userInteraction.ShowErrorMessageToUser(_textProvider.GetErrorMessageText("ImportFileError"));
                _log.Error(string.Format("Import file failed: {0}", ex));
            }
        }
    }
}
