/*
 * Unlocks the explorer's repository. Both unlock handlers flag the repository as unlocking, ask
 * the unlock service to unlock it, reread it from the provider, and publish a folder-selected
 * message only if it is no longer locked. Clearing local credentials for a local repository
 * instead republishes the current repository and folder while a wait state is held.
 */
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        private async void RepositoryUnlocked()
        {
            var selectedRepository = SelectedItem as RepositoryViewModel;
            // Uses the stored _repositoryId when the selected item is null or is not a
            // RepositoryViewModel.
            var repositoryId = selectedRepository?.Id ?? _repositoryId;

            if (repositoryId != null)
            {
                if (selectedRepository != null)
                {
                    selectedRepository.IsUnlocking = true;
                }

                await repositoryUnlockService.UnlockRepository(repositoryId);

                // The unlock can end with the repository still locked, so the state is read again
                // before navigating.
                var repository = repositoriesProvider.GetRepository(repositoryId);

                if (!repository.IsLocked)
                {
                    await PublishAsync(
                        new RepositoryFolderSelectedMessage(this, repositoryId));
                }
            }
        }

        private async void RepositoryLocked()
        {
            var repositoryId = Repository?.Id ?? _repositoryId;

            if (repositoryId != null)
            {
                if (Repository != null)
                {
                    Repository.IsUnlocking = true;
                }

                // Raised before the awaited unlock so bindings see the unlocking flag while it
                // runs.
                await RaisePropertyChanged(() => Repository);

                await repositoryUnlockService.UnlockRepository(repositoryId);

                var repository = repositoriesProvider.GetRepository(repositoryId);

                if (!repository.IsLocked)
                {
                    await PublishAsync(
                        new RepositoryFolderSelectedMessage(this, repositoryId));
                }
            }
        }

        private async void HandleClearLocalCredentialsMessage(ClearLocalCredentialsMessage msg)
        {
            if (Repository != null && Repository.IsLocalRepository)
            {
                // The wait state is disposed when the using block exits, after the publish has
                // been awaited.
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await PublishAsync(
                        new RepositoryFolderSelectedMessage(this, Repository.Id, Folder?.Id));
                }
            }
        }
    }
}
