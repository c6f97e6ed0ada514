using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Reloads the branch of a folder that was added or changed and merges it into the
        /// repository view model.
        /// </summary>
        private async Task ReloadFolderToUpdateRepositoryViewModel(RepositoryViewModel repositoryViewModel, SecretFolder folder)
        {
            //find the the folder which was added or updated. (The latter can happen if it was created before but a view model was not made. 
            //This situation arises when export is used to create a new database while other controls have opened the same repository)
            repositoryViewModel.TryGetFolderViewModel(folder.Id, out var updatedFolderViewModel);
            // The lookup runs before the reload so the existing view model, if any, can be updated
            // in place rather than duplicated.
            var newFolder = await repositoryViewModel.LoadFolderTreeFromRepository(folder.Id);
            // Without a view model the reloaded branch is added as a new folder.
            if (updatedFolderViewModel != null)
            {
                repositoryViewModel.UpdateModelByUpdatingFolder(updatedFolderViewModel,newFolder);
            }
            else repositoryViewModel.UpdateModelByAddingFolder(newFolder);
        }
        /// <summary>
        /// Completes a paste into the target folder: Cut moves the entities and Copy copies them,
        /// and the result is the entries the content manager returns. A null target folder is
        /// passed on as a null SecretFolder.
        /// </summary>
        private async Task<IEnumerable<SecretRepositoryEntity>> ResolveTargetFolders(ItemCommandType commandType, FolderViewModel targetFolder, List<SecretRepositoryEntity> pastedEntities)
        {
            return commandType == ItemCommandType.Cut ? await ContentManager.MoveItems(targetFolder?.SecretFolder, pastedEntities).ConfigureAwait(false) : await ContentManager.CopyItems(targetFolder?.SecretFolder, pastedEntities).ConfigureAwait(false);
        }
    }
}
