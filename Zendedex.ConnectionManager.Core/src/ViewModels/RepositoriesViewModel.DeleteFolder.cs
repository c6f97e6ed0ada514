/*
 * Deletes the currently selected folder and then moves the selection to what contained it. The
 * content manager is asked to delete the folder first. Then, under a wait state, the repository
 * model is updated, the containing node is expanded and selected, and the tree is redrawn. A
 * cancelled operation ends silently; any other error is shown to the user and logged.
 */
using System;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.Utils;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Because this is async void, the try block catches every exception so none escapes to the
        /// caller.
        /// </summary>
        public async void DeleteFolder()
        {
            try
            {
                var folder = SelectedItem as FolderViewModel;
                var repo = _repositories[folder.RepositoryId];
                await ContentManager.DeleteItems(new[] { folder.SecretFolder });
                using (await AppWaitState.CreateWaitState(DeletingFolderMessage))
                {
                    // The parent is read before the folder is removed from the model.
                    var parent = repo.GetParentViewModel(folder);
                    repo.UpdateModelByDeletingFolder(folder);

                    // A null parent sends the selection to the repository node itself.
                    if (parent == null)
                    {
                        OnExpandTreeViewNodeInteractionResult(repo);
                        await SelectItem(repo, false);
                    }
                    else
                    {
                        OnExpandTreeViewNodeInteractionResult(parent);
                        await SelectItem(parent, false);
                    }

                    RefreshTree();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The user sees only the message; the log gets the full exception.
                await ErrorHandler.ShowErrorMessageToUser(ex.Message);
                Logger.Error($"Deleting folder failed: {ex}");
            }
        }
    }
}
