/*
 * Keeps the view model's repository list and its Id-keyed dictionary in step with repository
 * deleted, created and connection-settings-changed messages. A deletion removes the entry from
 * both collections. It then refreshes the local repository's folder credentials and selects that
 * repository, or, if none is available, publishes a folder-selected message so the initial page
 * shows. A creation maps the stored repository into a view model, connects it and loads its folder
 * tree, then inserts, selects and expands it. A settings change reconnects a freshly mapped view
 * model and reloads its folder cache and tree.
 */
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Class RepositoriesViewModel.
    /// </summary>
    /// <seealso cref="Zendedex.ConnectionManager.Core.ViewModels.ViewModelBase{Zendedex.ConnectionManager.Core.Dialogs.Interactions.DummyRequest}" />
    public sealed partial class RepositoriesViewModel :
        ViewModelBase<DummyRequest>
    {
        #region Methods

        #region Public Methods

        #region Async

        /// <summary>
        /// Handles the repository deleted messages from other viewModels and passes it to the RepositoriesViewModel's list of Repositories
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private async void RepositoryDeletedMessageHandler(RepositoryDeletedMessage msg)
        {
            RepositoryViewModel repo;

            // An Id not in the dictionary means the repository is not listed here, so a repeated
            // delete message changes nothing.
            if (!Dictionary.TryGetValue(msg.RepositoryId, out repo))
            {
                return;
            }

            // Remove the repo from the list of repositories
            Dictionary.Remove(msg.RepositoryId);
            // Both collections are updated together so the dictionary and the observable list keep
            // the same entries.
            Repositories.Remove(repo);

            if (IsAnyLocalRepositoryConfiguredAndAvailable())
            {
                var localRepository = GetLocalRepository();

                try
                {
                    // A failure here is shown to the user and logged, but the local repository is
                    // still selected below.
                    await localRepository.UpdateFoldersSecretServerCredentials();
                }
                catch (Exception ex)
                {
                    await DialogService.ShowErrorMessageToUser(ex.Message);

                    Log.Error(string.Format(Resources.ErrorConnectingToRepository, ex));
                }

                SelectRepository(localRepository);
            }
            else
            {
                // No repositories available let initial page show
                MessageService.Publish(new RepositoryFolderSelectedMessage(this));
            }
        }

        /// <summary>
        /// Handles repositories created messages from other viewmodels and passes it to the RepositoriesViewModel's list of RepositoryViewModels.
        /// </summary>
        /// <param name="message">Message containing the repository to handle</param>
        private async void RepositoryCreatedMessageHandler(RepositoryCreatedMessage message)
        {
            try
            {
                var repositoryViewModel = MapService.Map<RepositoryViewModel>(RepositoryService.GetRepository(message.RepositoryId));

                if (repositoryViewModel.IsLocalRepository)
                {
                    var localRepository = repositoryViewModel.Repository;

                    localRepository.IsLocked = false;

                    // Update the repository so any encryption changes become available
                    var updatedLocalRepository = RepositoryService.UpdateRepository(localRepository);

                    repositoryViewModel.IsLocked = false;

                    // Connecting must finish before the folder tree can load, and any exception
                    // here skips the insertion below, so a repository that fails to connect never
                    // enters the list.
                    await repositoryViewModel.ConnectToRepository();
                    
                    await repositoryViewModel.LoadFolderTreeFromRepository();
                }
                else
                {
                    await repositoryViewModel.ConnectToRepository();
                    await repositoryViewModel.LoadFolderTreeFromRepository();
                }

                // Both collections are created together when no list exists yet, so the insert and
                // dictionary assignment below always have targets.
                if (Repositories == null)
                {
                    Repositories = new MvxObservableCollection<RepositoryViewModel>();
                    Dictionary = new Dictionary<string, RepositoryViewModel>();
                }
                
                // The position comes from GetCollectionViewModelIndex rather than appending, so
                // the new repository keeps the list's ordering.
                var indexToInsertAt = GetCollectionViewModelIndex(repositoryViewModel);

                Repositories.Insert(indexToInsertAt, repositoryViewModel);
                // Indexer assignment replaces an existing entry with the same Id instead of
                // throwing, as Add would.
                Dictionary[repositoryViewModel.Id] = repositoryViewModel;

                // Selected newly created repository
                SelectRepository(repositoryViewModel);

                // Expand repository folder nodes
                OnExpandTreeViewNodeInteractionResult(repositoryViewModel);
            }
            catch (OperationCanceledException)
            {
                // Repository connection process was cancelled
            }
            catch (ConnectionCanceledByUserException ex)
            {
                // User canceled the credential prompt
            }
            catch (ConnectionUnpublishedException ex)
            {
            }
            catch (Exception ex)
            {
                // Because the handler is async void, an escaping exception could not be awaited by
                // the caller, so every remaining failure is shown to the user and logged here.
                await DialogService.ShowErrorMessageToUser(ex.Message);

                Log.Error(string.Format(Resources.ErrorConnectingToRepository, ex));
            }
        }

        /// <summary>
        /// Handles the repository connection settings changed message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private async void RepositoryConnectionSettingsChangedMessageHandler(RepositoryConnectionSettingsChangedMessage msg)
        {
            try
            {
                // The view model is mapped afresh from the stored repository and is not added to
                // Repositories or Dictionary by this handler.
                var repositoryViewModel = MapService.Map<RepositoryViewModel>(RepositoryService.GetRepository(msg.RepositoryId));

                await repositoryViewModel.ConnectToRepository();
                // The folder cache is refreshed before the tree loads, so the tree is built from
                // data fetched under the new settings.
                await repositoryViewModel.RefreshFolderCacheInRepository();
                await repositoryViewModel.LoadFolderTreeFromRepository();

            }
            catch (OperationCanceledException)
            {
                // Repository connection process was cancelled
            }
            catch (ConnectionCanceledByUserException ex)
            {
                // User canceled the credential prompt
            }
            catch (ConnectionUnpublishedException ex)
            {
            }
            catch (Exception ex)
            {
                // Cancellation exceptions above end silently; only other failures reach the user
                // and the log.
                await DialogService.ShowErrorMessageToUser(ex.Message);

                Log.Error(string.Format(Resources.ErrorConnectingToRepository, ex));
            }
        }
        #endregion

        #endregion

        #endregion


    }
}
