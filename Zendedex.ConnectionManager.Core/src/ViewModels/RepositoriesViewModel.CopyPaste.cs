/*
 * Runs the copy, cut, paste and new-secret commands for the repository tree. Copy and cut hand the
 * selected items to the clipboard service. Paste reads the stored command and items back and
 * places them in the selected folder, or in the repository when no folder is selected. It then
 * refreshes the tree and restores the selection. A cut resets the clipboard after its items are
 * placed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Services;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage.Models;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Reads the pending clipboard command, applies it to the current selection and reports the
        /// changed folders to the tree in one bulk message.
        /// </summary>
        private async Task HandleItemPasted()
        {
            try
            {
                var folderViewModel = SelectedItem as FolderViewModel;

                var workPieces = await ClipboardService.GetCurrentCommand();
                var commandType = workPieces.Item1.Value;
                var clipboardItems = workPieces.Item2;

                // The repository is looked up from the first clipboard item only, and it is used
                // both for the bulk message and as the fallback selection.
                var repository = _repositories[clipboardItems.FirstOrDefault().SecretRepositoryId];

                // The wait state is disposed when this block exits, including when an exception
                // escapes it.
                using (await AppWaitState.CreateWaitState(_waitStateSource))
                {
                    // The clipboard items are moved or copied into the paste target before a cut
                    // resets the clipboard, so the folders added below are the entries the move or
                    // copy returns.
                    var items = await ResolveTargetFolders(commandType, folderViewModel, workPieces.Item2.ToList());

                    if (commandType == ItemCommandType.Cut)
                    {
                        await ClipboardService.Reset();
                    }

                    var bulkMessage = new ExplorerBulkCommandCompletedMessage(this, repository.Id, commandType);

                    if (commandType == ItemCommandType.Cut)
                    {
                        // For a cut, the source folders are reported as deleted so the tree drops
                        // them from their old place; a copy leaves them listed.
                        bulkMessage.DeletedFolders = clipboardItems.OfType<SecretFolder>().ToList();
                    }

                    bulkMessage.AddedOrUpdatedFolders = items.OfType<SecretFolder>().ToList();
                    // The tree is rebuilt only when the message carries folders.
                    if (bulkMessage.HasFolders)
                    {
                        await UpdateTreeAfterBulkCommand(bulkMessage);
                    }

                    // The paste target is selected again and its expansion tracked, so the tree
                    // stays on where the items landed.
                    if (folderViewModel != null)
                    {
                        SetSelectedItem(folderViewModel);
                        await TrackNodeExpansion(folderViewModel, false);
                    }
                    else
                    {
                        SetSelectedItem(repository);
                        await TrackNodeExpansion(repository, false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //user canceled
            }
            catch (Exception ex)
            {
                // Cancellation ends silently, while any other failure is shown to the user as its
                // message.
                await ExceptionHandler.ShowErrorMessageToUser(ex.Message);
            }
        }

        private async void HandleCopy()
        {
            // Only the first element of the bulk-command selection is put on the clipboard.
            await ClipboardService.Copy(GetItemsForBulkCommand().Item1);
        }

        private async void HandleCut()
        {
            await ClipboardService.Cut(GetItemsForBulkCommand().Item1);
        }

        private async void HandleNewSecret()
        {
            var folderViewModel = SelectedItem as FolderViewModel;

            // The target repository is the selection itself or, for a selected folder, the
            // repository found through its RepositoryId.
            var repo = SelectedItem is RepositoryViewModel ?
                (SelectedItem as RepositoryViewModel) :
                _repositories[folderViewModel.RepositoryId];

            // When a repository is selected, no folder is passed.
            var secret = await ContentManager.CreateSecret(repo.Repository, folderViewModel?.SecretFolder);
        }
    }
}
