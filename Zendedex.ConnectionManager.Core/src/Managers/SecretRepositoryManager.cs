/*
 * Lets the user edit a secret folder in a dialog. It gets an adapter for the folder's repository,
 * loads the parent folder, shows the edit dialog, saves the result behind a wait state and returns
 * it.
 */
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class LocalRepositoryContentManager
    {
        public async Task<SecretFolder> EditFolderInDialog(SecretFolder folder)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            var repositoryAdapter = await RepositoryAdapterFactory.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);

            SecretFolder parentFolder = null;

            // A folder with no parent id sends the dialog a null ParentFolder.
            if (folder.ParentFolderId != null)
            {
                parentFolder = await repositoryAdapter.GetFolder(folder.ParentFolderId);
            }

            var folderResult = await NavigationService
                .Navigate<EditFolderDialogViewModel, EditFolderRequest, FolderDialogResponse>(new EditFolderRequest
                {
                    ParentFolder = parentFolder,
                    Folder = folder
                }).ConfigureAwait(false);

            if (folderResult.Result)
            {
                var selectedFolder = folderResult.Folder;

                // The wait state is disposed once the save finishes, even if UpdateFolder throws.
                using (await AppWaitState.CreateWaitState(Messenger))
                {
                    await Task.Run(() => repositoryAdapter.UpdateFolder(selectedFolder));
                }

                // Returns the folder from the dialog response, not the argument.
                return selectedFolder;
            }

            // Cancelling the dialog reaches here, so callers must catch this to treat a cancel as
            // a normal outcome.
            throw new OperationCanceledException();
        }
    }
}
