/*
 * Folder-related members of the explorer view model: building the breadcrumb trail from the
 * repository root down to the current folder, creating a folder where the user is, and turning a
 * click on a repository or folder into a selection. Creation and click handling both hold an app
 * wait state while reloading, and both report failures to the user and the log instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
	/// <inheritdoc cref="ExplorerViewModelBase" />
    /// <summary>
    ///     Navigation View Model. Manages List of Secrets, Folders, and allows for many actions like OpenLocation,
    ///     RevealPassword, Move, and Copy to be called on the working list
    /// </summary>
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        /// <summary>
        /// Walks up from the current folder through ParentFolderId and returns the path root first.
        /// For repository R holding A, with B inside A as current, the stack gets B, A, then R, and
        /// popping gives R, A, B. With no current folder, the list holds only the repository.
        /// </summary>
        public async Task<List<RepositoryEntityViewModel>> GetParentFoldersFromTrailingFolder()
        {
            var parentFolders = new Stack<RepositoryEntityViewModel>();
            var returnList = new List<RepositoryEntityViewModel>();

            var nextId = Folder?.SecretFolder?.ParentFolderId;

            //add current folder to the list
            if (Folder != null)
                parentFolders.Push(Folder);

            while (nextId != null)
            {
                // Each ancestor is fetched on its own, since only the parent id is known, and the
                // loop ends at a folder whose parent id is null.
                var folder = await ParentRepository.Adapter.GetFolder(nextId).ConfigureAwait(false);
                nextId = folder.ParentFolderId;
                var folderVm = mapper.Map<SecretFolder, FolderViewModel>(folder);
                parentFolders.Push(folderVm);
            }

            //add root folder to the list
            parentFolders.Push(ParentRepository);

            while (parentFolders.Count > 0)
                returnList.Add(parentFolders.Pop());

            return returnList;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so every failure is handled here.
        /// The new folder goes under the current folder, or at the repository root when Folder is
        /// null.
        /// </summary>
        public async void CreateFolderAsync(string folderName)
        {
            try
            {
                var folder = new SecretFolder
                {
                    SecretRepositoryId = ParentRepository.Id,
                    ParentFolderId = Folder?.Id
                };

                var result = await ContentManager.CreateFolder(folder);

                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await ReloadContentToShowEntity(result, true);

                    // The message carries the repository id and the new folder id so subscribers
                    // can find the created folder.
                    var folderCreatedMessage = new ExplorerFolderCreatedMessage(this, ParentRepository.Id, result.Id);

                    messenger.Publish(folderCreatedMessage);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.Error($"{ex}");
            }
        }

        public async void OnFolderItemClicked(object item)
        {
            // The first exchange only reads folderSelectedFlag; the second sets folderClickFlag to
            // 1 only when it was 0. While a selection or another click is in progress, the click
            // is dropped.
            if (1 == Interlocked.CompareExchange(ref folderSelectedFlag, 0, 0) ||
                1 == Interlocked.CompareExchange(ref folderClickFlag, 1, 0))
                return;

            try
            {
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                if (item is RepositoryViewModel repository)
                {
                    // A repository click selects its root, so the folder id is null.
                    await OnRepositoryFolderSelected(new RepositoryFolderSelectedMessage(this, repository.Id, null, false, false));
                }
                else if (item is FolderViewModel folder)
                {
                    await OnRepositoryFolderSelected(new RepositoryFolderSelectedMessage(this, folder.RepositoryId, folder.Id, false, false));
                }
            }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.Error($"{ex}");
            }
            finally
            {
                // Release the click flag so later clicks are handled, even if selection throws.
                Interlocked.CompareExchange(ref folderClickFlag, 0, 1);
            }
        }
    }
}
