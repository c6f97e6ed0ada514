/*
 * Reloads a node of the repository tree, either when a folder-refreshed message arrives or when
 * the reload command runs on the currently selected node. Both handlers pass the node to
 * ReloadEntity. Both catch their own errors: cancellations and the two connection exceptions are
 * ignored without notice, and any other exception is shown to the user and logged.
 */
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
        private async void ExplorerFolderRefreshed(ExplorerFolderRefreshedMessage obj)
        {
            // The method is async void, so no caller can observe its exceptions; they must all be
            // handled here.
            try
            {
                var repository = RepositoryIndexer[obj.RepositoryId];

                // A null FolderId means the whole repository was refreshed, so no folder lookup is
                // made.
                RepositoryEntityViewModel item = obj.FolderId != null
                    ? await repository.GetFolderFormRepository(obj.FolderId)
                    : null;

                // If the folder lookup yields null, the repository itself is reloaded instead.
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
                // The user sees only the message text, while the log records the full exception.
                await _dialogService.ShowErrorMessageToUser(exception.Message);
                Log.Error($"Error : {exception}");
            }

        }
        #endregion

        #region Commands
        private async void ReloadSelectedItem()
        {
            // The method is async void like the message handler, so errors are caught and reported
            // the same way.
            try
            {
                await ReloadEntity(_selectedNode);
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
