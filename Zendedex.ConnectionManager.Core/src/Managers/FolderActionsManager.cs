/*
 * Both methods share one flow: they resolve the folder's repository adapter and repository, look
 * up the parent folder when one is set, and show a folder dialog with a display path. If the
 * dialog is confirmed, they save its folder through the adapter on a thread-pool task while a
 * localized wait state is shown. Each method returns the folder the adapter gives back.
 */
using Autofac;
using AutoMapper;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.LocalStorage;
namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class LocalRepositoryContentManager
    {
        /// <summary>
        /// Creates a new Folder
        /// </summary>
        /// <param name="secretRepositoryEntity">Folder whose repository and parent folder are used to create the new folder</param>
        /// <returns></returns>
        public override async Task<SecretFolder> CreateFolder(SecretFolder secretRepositoryEntity)
        {
            // A null argument fails here, before any repository lookup or dialog.
            if (secretRepositoryEntity == null)
                throw new ArgumentNullException(nameof(secretRepositoryEntity));

            // Both lookups are keyed by the same repository id. The adapter serves the parent
            // lookup and the save, while the repository is only used for its name.
            var adapter = await RepositoryManager.CreateRepositoryAdapter(secretRepositoryEntity.SecretRepositoryId).ConfigureAwait(false);
            var repo = RepositoryManager.GetRepository(secretRepositoryEntity.SecretRepositoryId);

            // A null ParentFolderId means a root-level folder, so no parent is fetched.
            SecretFolder parentFolder = secretRepositoryEntity.ParentFolderId != null
                ? await adapter.GetFolder(secretRepositoryEntity.ParentFolderId)
                : null;

            // The path is the repository name for a root folder, otherwise the parent's FullPath
            // alone. For example, parent FullPath "A/B" shows "A/B".
            var result = await NavigationService.Navigate<CreateFolderDialogViewModel, CreateFolderRequest, FolderDialogResponse>(new CreateFolderRequest
            {
                Folder = secretRepositoryEntity,
                ParentFolder = parentFolder,
                TargetPath = parentFolder == null ? repo.Name : parentFolder.FullPath
            }, null, default(CancellationToken)).ConfigureAwait(false);

            // A declined dialog saves nothing and surfaces as OperationCanceledException, so
            // callers must catch it to treat cancellation as normal.
            if (!result.Result) throw new OperationCanceledException();

            var folder = result.Folder;
            // The using block ends the wait state when the save completes or throws.
            using (await AppWaitState.CreateWaitState(Localize(Models.LocalizationContentKeys.FoldersWaitMessageKey)))
            {
                // The created folder replaces the dialog's folder, so the caller receives what the
                // adapter returned rather than the unsaved dialog result.
                await Task.Run(async () => folder = await adapter.CreateFolder(folder).ConfigureAwait(false));
            }
            return folder;
        }

        /// <summary>
        /// Updates a given Folder
        /// </summary>
        /// <param name="folder">The folder to update</param>
        /// <returns></returns>
        public async Task<SecretFolder> UpdateFolder(SecretFolder folder)
        {
            // Unlike CreateFolder, there is no explicit null check here, so a null folder fails on
            // this property access.
            var adapter = await RepositoryManager.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);
            var repo = RepositoryManager.GetRepository(folder.SecretRepositoryId);

            SecretFolder parentFolder = folder.ParentFolderId != null ? await adapter.GetFolder(folder.ParentFolderId) : null;
            // Here the repository name is prefixed, so repository "Main" with parent FullPath
            // "A/B" shows "Main/A/B".
            var result = await NavigationService.Navigate<EditFolderDialogViewModel, EditFolderRequest, FolderDialogResponse>(new EditFolderRequest
            {
                Folder = folder,
                TargetPath = parentFolder == null ? repo.Name : $"{repo.Name}/{parentFolder.FullPath}"
            }, null, new CancellationToken()).ConfigureAwait(false);

            // A cancelled edit returns the original folder unchanged instead of throwing.
            if (!result.Result)
                return folder;

            var updateFolder = result.Folder;
            using (await AppWaitState.CreateWaitState(Localize(Models.LocalizationContentKeys.FoldersWaitMessageKey)))
            {
                // The assignment replaces the dialog's folder with the adapter's result, which is
                // what gets returned.
                await Task.Run(async () => updateFolder = await adapter.UpdateFolder(updateFolder).ConfigureAwait(false));
            }
            return updateFolder;
        }
    }
}
