/*
 * Lets the user edit the selected folder in a dialog, then reloads that folder's tree from its
 * repository and swaps it into the model. The reloaded folder is selected and expanded, and any
 * failure is reported to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        #region FolderOptions

        /// <summary>
        /// Being async void, it catches failures itself: a cancelled dialog ends quietly, and other
        /// errors are shown and logged.
        /// </summary>
        private async void EditSelectedFolder()
        {
            try
            {
                // The selection is treated as a FolderViewModel, whose RepositoryId picks the
                // service that reloads it.
                var folder = _selectedItem as FolderViewModel;
                var repositoryService = _repositoryServices[folder.RepositoryId];
                // The folder is edited in its dialog; a cancelled dialog edits nothing.
                var editedFolder = (await ContentManager.EditItems(new List<SecretRepositoryEntity> { folder.SecretFolder })).FirstOrDefault()
                    ?? throw new OperationCanceledException();

                // The wait state is disposed when the block exits, even if loading throws.
                using (await AppWaitState.CreateWaitState(_waitStateOwner))
                {
                    FolderViewModel updatedFolder = null;
                    // The tree loads on a thread-pool thread; the model update after this await
                    // continues on the caller's context.
                    await Task.Run(async () =>
                    {
                        updatedFolder = await repositoryService
                            .LoadFolderTreeFromRepository(((SecretRepositoryEntity)editedFolder).Id)
                            .ConfigureAwait(false);
                    });

                    // The old folder is replaced before the new one is selected, so selection and
                    // expansion act on a node in the model.
                    repositoryService.UpdateModelByUpdatingFolder(folder, updatedFolder);
                    SelectItem(updatedFolder);
                    await TrackNodeExpansion(updatedFolder, true);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await _dialogService.ShowErrorMessageToUser(ex.Message);
                // The log gets the full exception text, while the user sees only its message.
                _log.Error(string.Format("{0}", ex));
            }
        }

        #endregion FolderOptions
    }
}
