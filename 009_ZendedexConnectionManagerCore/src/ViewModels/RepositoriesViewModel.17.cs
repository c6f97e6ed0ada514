using AutoMapper;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Repositories view model.
    /// </summary>
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        #region Properties
        #endregion

        #region Methods
        #endregion

        #region Inner Types
        #endregion

        #region Messages
        /// <summary>
        /// Pins the selected repository or folder to quick access inside a wait state, then updates
        /// the list, the indexer and listeners.
        /// </summary>
        private async Task ItemPinned()
        {
            using (await AppWaitState.CreateWaitState(_waitStateOwner))
            {
                if (_selectedEntity is RepositoryViewModel repository)
                {
                    var repositoryIndex = Repositories.IndexOf(repository);
                    if (repositoryIndex != -1)
                    {
                        RepositoryViewModel updatedRepository = null;
                        // Pinning runs on a worker thread so the UI stays responsive; the result
                        // is applied back here after the await.
                        await Task.Run(async () =>
                        {
                            updatedRepository = await repository.PinToQuickAccess();
                        });
                        // The await on Task.Run lets the collection change meanwhile, so the index
                        // is looked up again; if the repository was removed during pinning,
                        // nothing is replaced or announced.
                        repositoryIndex = Repositories.IndexOf(repository);
                        if (repositoryIndex != -1)
                        {
                            Repositories[Repositories.IndexOf(repository)] = updatedRepository;

                            RepositoryIndexer[updatedRepository.Id] = updatedRepository;

                            NotifyRepositoryUpdated(updatedRepository);

                            NotifyRepositoryItemPinned(updatedRepository);
                        }
                    }
                }
                else if (_selectedEntity is FolderViewModel folder)
                {
                    // The folder's owning repository is found through the indexer by id, so the
                    // folder must belong to an indexed repository.
                    repository = RepositoryIndexer[folder.RepositoryId];

                    RepositoryViewModel updatedRepository = null;
                    await Task.Run(async () =>
                    {
                        updatedRepository = await repository.PinToQuickAccess(folder);
                    });

                    // Only the folder inside the existing repository view model is updated; the
                    // repository entry in the list is not replaced.
                    repository.UpdateModelByUpdatingFolder(folder, updatedRepository);

                    NotifyRepositoryUpdated(updatedRepository);
                }
            }
        }
        /// <summary>
        /// Async void handler, so every exception is caught here; cancellations and unpublished
        /// connections are ignored silently, anything else is shown to the user and logged.
        /// </summary>
        private async void ExplorerFolderRefreshed(ExplorerFolderRefreshedMessage obj)
        {
            try
            {
                var repository = RepositoryIndexer[obj.RepositoryId];

                // Without a folder id the whole repository is reloaded.
                RepositoryEntityViewModel item = obj.FolderId != null
                    ? await repository.GetFolderFormRepository(obj.FolderId)
                    : null;

                await ReloadEntity(item ?? repository);
            }
            catch (OperationCanceledException)
            {
            }
            catch (ConnectionCanceledByUserException)
            {
            }
            catch (ConnectionUnpublishedException)
            {
            }
            catch (Exception exception)
            {
                await _dialogService.ShowErrorMessageToUser(exception.Message);
                Log.Error($"Error : {exception}");
            }

        }
        #endregion

        #region Commands
        /// <summary>
        /// Same error handling as the folder refresh handler: cancellation is silent, other
        /// failures reach the user.
        /// </summary>
        private async void ReloadSelectedItem()
        {
            try
            {
                await ReloadEntity(_selectedEntity);
            }
            catch (OperationCanceledException)
            {
            }
            catch (ConnectionCanceledByUserException)
            {
            }
            catch (ConnectionUnpublishedException)
            {
            }
            catch (Exception exception)
            {
                await _dialogService.ShowErrorMessageToUser(exception.Message);
                Log.Error($"Error : {exception}");
            }
        }
        #endregion

    }
}
