/*
 * Loads repository content for the explorer and reacts when a repository is unlocked. An unlock
 * message reloads that repository's content view, then either restores a search or announces a
 * root folder selection. LoadOrReconnectRepository resolves the repository and optional folder on
 * a worker task, then assigns Repository and Folder. SetEntities fetches the entity list and
 * folder count off the calling thread, copies each repository's unlocking flag, then shows the
 * list and clears the current repository.
 */
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.Messages;
using AutoMapper;
using Zendedex.ConnectionManager.Common;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Core.Validation;
using Zendedex.ConnectionManager.SecretServer.Messages;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using ExplorerContentType = Zendedex.ConnectionManager.Common.Constants.ExplorerContentType;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        private async void OnRepositoryUnlocked(RepositoryUnlockedMessage message)
        {
            // A null message is ignored, so nothing reloads.
            if (message == null)
            {
                return;
            }

            // The search restore and the folder-selected message below both run only after this
            // reload of the unlocked repository finishes.
            await LoadContentViewAsyncInternal(message.RepositoryId);

            if (ContentType == ExplorerContentType.Search)
            {
                await LoadSearchContentViewAsyncInternal(); //restore search
            }
            else if (Folder == null)
            {
                //We loaded root of repository from main menu
                await PublishMessage(new RepositoryFolderSelectedMessage(this));
            }
        }

        public async Task LoadOrReconnectRepository(string repositoryId, string folderId = null)
        {
            RepositoryViewModel repository = null;
            FolderViewModel folder = null;

            // Mapping and connecting run inside Task.Run, and the results are kept in locals so
            // Repository and Folder are set only after the work completes.
            await Task.Run(async () =>
            {
                repository = mapper.Map<RepositoryViewModel>(repositoriesProvider.GetRepository(repositoryId));
                // A locked repository is neither connected nor asked for its folder, so Folder
                // ends up null even when a folderId was passed.
                if (!repository.IsLocked)
                {
                    await repository.ConnectToRepository();

                    if (folderId != null)
                    {
                        folder = mapper.Map<FolderViewModel>(await repository.Adapter.GetFolder(folderId));
                    }
                }              
            });

            Repository = repository;
            Folder = folder;
        }

        public async Task SetEntities(string repositoryEntityId)
        {
            try
            {
                List<RepositoryEntityViewModel> repositoryEntities = null;
                var folderCount = 0;

                await Task.Run(async () =>
                {
                    var repositoriesResult = await SetRepositoryEntities();
                    // Item1 holds the entities and Item2 the folder count that becomes ItemsCount.
                    repositoryEntities = repositoriesResult.Item1;
                    folderCount = repositoriesResult.Item2;
                });

                ItemsCount = folderCount;

                foreach (var item in repositoryEntities)
                {
                    if (item is RepositoryViewModel repository)
                    {
                        // A repository the provider does not contain gets false, since
                        // ContainsRepository guards the GetRepository call.
                        repository.IsUnlocking =
                            repositoriesProvider.ContainsRepository(item.Id) &&
                            repositoriesProvider.GetRepository(item.Id).IsUnlocking;
                    }
                }

                SetEntities(repositoryEntities);
                FolderParents = new MvxObservableCollection<RepositoryEntityViewModel>();                
                // Clearing FolderParents and Repository leaves the explorer showing the entity
                // list with no repository selected.
                Repository = null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                // Any failure is logged first and then passed to the error processing manager.
                await errorProcessingManager.ProcessException(ex);
            }
        }
    }
}
