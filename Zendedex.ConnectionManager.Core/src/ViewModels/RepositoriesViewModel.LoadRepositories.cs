/*
 * Fills the repository tree when the view appears, once the configuration is unlocked.
 * ViewAppearing guards entry with an interlocked flag, then runs GetRepositories on a worker
 * thread. GetRepositories maps the stored repositories into view models and indexes them by Id in
 * _repositories. It also marks the first autoload repository unlocked, stores that, connects it
 * and loads its folder tree. Back in ViewAppearing the list is re-sorted for display, one
 * repository is selected, the explorer is opened and a folder-selected message is published, after
 * which other locked remote autoload repositories get an unlock request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel :
        ViewModelBase<DummyRequest>
    {
        public override async void ViewAppearing()
        {
            // Before the storage is loaded (a first-run or login dialog still open, a locked app)
            // the tree is filled when LocalStorageLoadedMessage comes (FolderMessages).
            if (!_configurationManager.IsConfigurationUnlocked)
            {
                return;
            }

            // Only the caller that swaps _gettingRepositories from 0 to 1 continues; while it
            // stays 1, later appearances return at once.
            if (1 == Interlocked.CompareExchange(ref _gettingRepositories, 1, 0))
            {
                return;
            }

            List<RepositoryViewModel> repositories = null;
            // GetRepositories runs on a worker thread, and the collection below is built after the
            // await resumes.
            await Task.Run(async () => repositories = await GetRepositories());

            // Display order puts autoload repositories first, then sorts by name.
            Repositories = new MvxObservableCollection<RepositoryViewModel>(
                repositories.OrderByDescending(r => r.IsAutoload).ThenBy(r => r.Name));

            // The stable sort keeps the local-first order, so this is the same autoload repository
            // GetRepositories opened; with none, the first mapped repository is selected.
            var selectRepo = repositories.OrderByDescending(r => r.IsAutoload).FirstOrDefault();
            if (selectRepo != null)
            {
                SelectRepository(selectRepo);
            }

            await _navigationService.Navigate<ExplorerViewModel>();

            _messenger.Publish(new RepositoryFolderSelectedMessage(this));

            repositories.ForEach(r =>
            {
                // The repository already opened in GetRepositories has IsLocked false, so it is
                // skipped here.
                if (r.IsAutoload && !r.IsLocalRepository && r.IsLocked)
                {
                    r.IsUnlocking = true;
                    _log.Debug($"Unlocking {r.Name}");
                    var unlockRepository = _repositoryService.UnlockRepository(r.Id);
                }
            });
        }

        private async Task<List<RepositoryViewModel>> GetRepositories()
        {
            var allRepositories = this._secretStoreRepository.GetRepositories();

            // Local stores first (true before false), then by name.
            var repositories = _mapper.Map<IEnumerable<RepositoryViewModel>>(allRepositories)
                .OrderByDescending(x => x.IsLocalRepository)
                .ThenBy(x => x.Name)
                .ToList();

            // ToDictionary throws if two repositories share an Id.
            _repositories = repositories.ToDictionary(k => k.Id);

            var selectedRepo = repositories.FirstOrDefault(r => r.IsAutoload);
            if (selectedRepo != null)
            {
                var repo = this._secretStoreRepository.GetRepository(selectedRepo.Id);
                var localRepo = selectedRepo.Repository;
                // The unlocked flag is written to the stored record before connecting and loading
                // the tree.
                localRepo.IsLocked = false;
                SecretRepository result = this._secretStoreRepository.UpdateRepository(localRepo);
                selectedRepo.IsLocked = false;
                await selectedRepo.ConnectToRepository();
                await selectedRepo.LoadFolderTreeFromRepository();
            }

            return repositories;
        }
    }
}
