using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Helpers the tree's pieces call and no piece declares, written from their callers.
    /// </summary>
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Asks the view to select the repository's node; the view answers through SelectNodeCommand,
        /// which makes it the current node and shows it in the explorer.
        /// </summary>
        private void SelectRepository(RepositoryViewModel repository) => OnSelectTreeViewNodeInteractionResult(repository);

        /// <summary>
        /// Reads the repositories again (local storage has just been loaded) and shows them in the same
        /// order as the view's first appearance (LoadRepositories ViewAppearing), selecting the first auto-load one.
        /// </summary>
        private async Task RefreshRepositories()
        {
            List<RepositoryViewModel> repositories = null;
            await Task.Run(async () => repositories = await GetRepositories());

            Repositories = new MvxObservableCollection<RepositoryViewModel>(
                repositories.OrderByDescending(r => r.IsAutoload).ThenBy(r => r.Name));

            var selectRepo = repositories.FirstOrDefault(r => r.IsAutoload);
            if (selectRepo != null)
                SelectRepository(selectRepo);
        }

        /// <summary>True when the tree holds a local repository that is unlocked.</summary>
        private bool IsAnyLocalRepositoryConfiguredAndAvailable() => _repositories.Values.Any(r => r.IsLocalRepository && !r.IsLocked);

        /// <summary>The first unlocked local repository of the tree, or null.</summary>
        private RepositoryViewModel GetLocalRepository() => _repositories.Values.FirstOrDefault(r => r.IsLocalRepository && !r.IsLocked);

        /// <summary>
        /// Opens the create-secret dialog for the selected folder (or repository root) through the
        /// repository's content manager, as CopyPaste's HandleNewSecret does.
        /// </summary>
        private async Task ShowSecretCreationDialog(Secret secret)
        {
            var folderViewModel = SelectedItem as FolderViewModel;
            var repo = SelectedItem as RepositoryViewModel ?? _repositories[folderViewModel.RepositoryId];
            await ContentManager.CreateSecret(repo.Repository, folderViewModel?.SecretFolder);
        }

        /// <summary>
        /// Reads a node's folders again from its repository: a folder's branch is reloaded in place,
        /// an unlocked repository reloads its whole folder tree. When the node is the selected one,
        /// the selection is published again so the explorer shows the new content.
        /// </summary>
        private async Task ReloadEntity(RepositoryEntityViewModel entity)
        {
            if (entity is FolderViewModel folder)
            {
                await ReloadFolderToUpdateRepositoryViewModel(_repositories[folder.RepositoryId], folder.SecretFolder);
            }
            else if (entity is RepositoryViewModel repository && !repository.IsLocked)
            {
                await repository.RefreshFolderCacheInRepository();
                await repository.LoadFolderTreeFromRepository();
            }

            if (entity != null && entity == _selectedNode)
                PublishSelectedFolder();
        }

        /// <summary>Tells the view the repository list changed, so the tree is drawn again.</summary>
        private void RefreshTree() => RaisePropertyChanged(() => Repositories);

        /// <summary>
        /// A locked repository chosen from the master menu starts unlocking (the configuration
        /// manager asks for its password and publishes the unlocking messages).
        /// </summary>
        private void AutoConnectRepository(RepositoryViewModel repository)
        {
            if (repository.IsLocked && !repository.IsUnlocking)
                _ = _configurationManager.UnlockRepository(repository.Id);
        }
    }
}
