#region

using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;

#endregion

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        private async void OnNodeSelected(object node)
        {
            await TrackNodeExpansion(node, false);
        }

        /// <summary>
        /// Clears or sets the selection and refreshes command states before anything else, so a
        /// null node still resets commands. The explorer is opened for any non-null node, but the
        /// message only goes out when a repository can be resolved.
        /// </summary>
        private async Task TrackNodeExpansion(object node, bool expand)
        {
            SelectedNode = node as RepositoryEntityViewModel;
            UpdatePossibilities();

            if (node == null)
                return;

            await _navigationService.Navigate<ExplorerViewModel>();

            var repo = node as RepositoryViewModel;
            var folderViewModel = node as FolderViewModel;
            SecretFolder folder = null;

            if (folderViewModel != null)
            {
                folder = folderViewModel.SecretFolder;
                // A folder's repository is looked up by its RepositoryId, so the repository must
                // already be in _repositories or the indexer fails.
                repo = _repositories[folderViewModel.RepositoryId];
            }

            if (repo != null)
                _messenger.Publish(new RepositoryFolderSelectedMessage(this, repo.Repository.Id, folder?.Id, expand, false));
        }

        private async void BeginSecretCreation()
        {
            await ShowSecretCreationDialog(new RdpSecret());
        }

        private async Task CreateSecret(Secret secret)
        {
            try
            {
                //Determine the actual selected node. If the user has selected the Repository but
                //one of its child folder is logically selected in the UI, use that folder.
                var folderViewModel = _selectedNode as FolderViewModel;
                var repo = _selectedNode as RepositoryViewModel;

                // Expects a folder or repository to be selected; with neither, folderViewModel is
                // null and this line throws, which the general catch reports to the user.
                secret.SecretRepositoryId = repo == null ? folderViewModel.RepositoryId : repo.Id;
                // A null parent id places the secret directly under the repository.
                secret.ParentFolderId = folderViewModel?.Id;

                var serverSecret = await ContentManager.CreateSecret(secret);

                // Re-selecting the same node republishes the selection without expanding it.
                await TrackNodeExpansion(folderViewModel ?? (object)repo, false);
            }
            catch (OperationCanceledException)
            {
                //Ignore as this is in response to a UI cancellation request
            }
            catch (Exception e)
            {
                await DialogBroker.ShowErrorMessageToUser(e.Message);
                Logger.Error($"Error Creating Secret:{e}");
            }
        }

        private async void CreateFolder()
        {
            try
            {
                //Determine the actual selected node. If the user has selected the Repository but
                //one of its child folder is logically selected in the UI, use that folder.
                var folderViewModel = _selectedNode as FolderViewModel;

                // A repository selection creates a top-level folder; otherwise the folder's owning
                // repository is used and the new folder nests under it.
                var repo = _selectedNode is RepositoryViewModel ? _selectedNode as RepositoryViewModel : _repositories[folderViewModel.RepositoryId];

                var folder = new SecretFolder
                {
                    SecretRepositoryId = repo.Id,
                    ParentFolderId = folderViewModel?.Id
                };

                var created = await ContentManager.CreateFolder(folder);
                var model = _mapper.Map<FolderViewModel>(created);

                //Allow the view model to update itself now that it has been created and persisted
                repo.UpdateModelByAddingFolder(model);

                //Add it to the tree via our custom object.
                if (folderViewModel == null)
                    OnExpandTreeViewNodeInteractionResult(repo);
                else
                    OnExpandTreeViewNodeInteractionResult(folderViewModel);

                // Runs after the repository model and node path are updated, so the new folder is
                // added under its parent.
                OnSelectTreeViewNodeInteractionResult(model);

                // Selects the new folder so it becomes the current node.
                await TrackNodeExpansion(model, false);
            }
            catch (OperationCanceledException)
            {
                //Ignore as this is in response to a UI cancellation request
            }
            catch (Exception ex)
            {
                await DialogBroker.ShowErrorMessageToUser(ex.Message);
                Logger.Error($"Error Creating Folder:{ex}");
            }
        }
    }
}
