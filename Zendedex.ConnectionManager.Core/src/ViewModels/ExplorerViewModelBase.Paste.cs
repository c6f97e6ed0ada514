using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Localization;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        #region Paste
        /// <summary>
        /// Runs as async void, so every failure must be caught here; the catch blocks below keep
        /// exceptions from escaping to the caller's synchronization context.
        /// </summary>
        private async void Paste()
        {
            try
            {
                //The target is the selected folder if there is one, otherwise the folder we are currently in
                var folder = selectedItem as FolderViewModel ?? Folder;
                // An OperationCanceledException here means there is nothing to paste, and it is
                // swallowed below without telling the user.
                var currentCommand = await copyPasteManager.GetCurrentCommand();
                var commandType = currentCommand.Item1.Value;
                var items = currentCommand.Item2;
                // The wait state is disposed when this block ends, including when an exception is
                // thrown, so the busy indicator never outlives the paste.
                using (var appWaitState = await Zendedex.ConnectionManager.Core.Utils.AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    //Move or copy all the items in the list into the target folder
                    List<SecretRepositoryEntity> pasteObjects = (await Task.Run(async () =>
                    {
                        // The move or copy runs on a worker thread so the UI stays responsive
                        // while it works.
                        if (commandType == ItemCommandType.Cut)
                            return await ContentManager.MoveItems(folder?.SecretFolder, items).ConfigureAwait(false);
                        return await ContentManager.CopyItems(folder?.SecretFolder, items).ConfigureAwait(false);
                    })).ToList();

                    // Only a cut clears the clipboard; after a copy the same items can be pasted
                    // again.
                    if (commandType == ItemCommandType.Cut)
                    {
                        await copyPasteManager.Reset(); // reset the clipboard and restore state to clean.
                    }

                    // When pasting into the folder being viewed, reload and highlight one pasted
                    // item, choosing folders before secrets and names in descending order.
                    if (folder?.Id == Folder?.Id)
                    {
                        var selectedModel = pasteObjects.OrderBy(x => !x.IsFolder).ThenByDescending(x => x.Name).FirstOrDefault(); // select the first location after paste.
                        await ReloadContentToShowEntity(selectedModel, true);
                    }
                    else if(items.Any(x => x == selectedItem?.Entity))
                    {
                        // When a cut item was the selection but the target is another folder,
                        // refresh the current view so the moved item disappears.
                        isLoading = true;
                        await UpdateContent(true);
                    }
                    // Other explorers rely on this message: a cut reports its source folders as
                    // deleted and the pasted folders as added, and a copy reports only the added
                    // folders.
                    var explorerBulkCommandCompletedMessage = new ExplorerBulkCommandCompletedMessage(this, Repository.Id, commandType);
                    if(commandType==ItemCommandType.Copy)
                        explorerBulkCommandCompletedMessage.AddedOrUpdatedFolders = pasteObjects.OfType<SecretFolder>().ToList();
                   else if(commandType == ItemCommandType.Cut)
                    {
                        explorerBulkCommandCompletedMessage.DeletedFolders = items.OfType<SecretFolder>().ToList();
                        explorerBulkCommandCompletedMessage.AddedOrUpdatedFolders = pasteObjects.OfType<SecretFolder>().ToList();
                    }

                    // Published only when folders changed, because pasting secrets alone leaves
                    // every folder tree as it was.
                    if (explorerBulkCommandCompletedMessage.HasFolders)
                    {
                        //this will be picked up by the repository explorer and the other folder explorer so it load its data
                        messenger.Publish(explorerBulkCommandCompletedMessage);
                    }
                }
            }
            catch(OperationCanceledException)
            {
                //no paste operation has been found.
                //It is okay if there are no instructions
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
            finally
            {
                // Always cleared, even when UpdateContent was never reached.
                isLoading = false;
            }
        }
        
        #endregion

    }
}
