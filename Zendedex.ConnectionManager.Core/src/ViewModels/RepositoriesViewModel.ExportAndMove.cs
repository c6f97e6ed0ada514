/*
 * Exports the selected item and moves cut items into the current selection in the repositories
 * view model. Both operations run inside an app wait state that is released on every exit path,
 * ignore cancellation, and show any other error's message to the user. Export asks a dialog for
 * the path and password option first, while paste moves the entities, refreshes the tree for
 * folders, and then reselects the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// When the selection is not a FolderViewModel, for example a repository, null is passed to
        /// Export in place of a folder.
        /// </summary>
        private async void ExportSelectedItem()
        {
            try
            {
                using (await AppWaitState.CreateWaitState(_waitStateContext))
                {
                    var request = new ExportEntityRequest
                    {
                        EntityName = SelectedItem.Name
                    };
                    var response = await _navigationService.Navigate<ExportEntityDialogViewModel, ExportEntityRequest, ExportEntityResponse>(request);
                    // A false Result means the dialog was dismissed, so nothing is exported.
                    if (response.Result)
                    {
                        var path = response.Path;
                        var options = new ExportOptions
                        {
                            ExportPassword = response.IsExportPassword
                        };
                        var folder = SelectedItem as FolderViewModel;
                        await _exportImportLocalStorage.Export(path, folder?.SecretFolder, options);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await _messageService.ShowErrorMessageToUser(ex.Message);
                // Export both shows and logs the error, while paste only shows it.
                _log.Error(string.Format("{0}", ex));
            }
        }

        /// <summary>
        /// The parameter may be a single entity view model or a list of them. Any other value
        /// leaves the list empty and returns before the wait state starts.
        /// </summary>
        private async void PasteItems(object parameter)
        {
            var entities = new List<SecretRepositoryEntity>();
            if (parameter is RepositoryEntityViewModel entityViewModel)
            {
                entities.Add(entityViewModel.Entity);
            }
            else if (parameter is List<RepositoryEntityViewModel> entityViewModels)
            {
                entities.AddRange(entityViewModels.Select(x => x.Entity));
            }

            if (!entities.Any())
            {
                return;
            }

            try
            {
                using (await AppWaitState.CreateWaitState(_waitStateContext))
                {
                    // The repository comes from the first entity only. A missing id throws from
                    // the indexer and reaches the generic catch.
                    var repository = _repositories[entities.FirstOrDefault().SecretRepositoryId];
                    var targetFolder = SelectedItem as FolderViewModel;
                    var movedEntities = await ContentManager.MoveItems(targetFolder?.SecretFolder, entities);

                    // The original folders are reported as deleted and the moved results as added,
                    // so the tree drops the old nodes and inserts the new ones. A paste of only
                    // non-folder entities skips this refresh.
                    var message = new ExplorerBulkCommandCompletedMessage(this, repository.Id, ItemCommandType.Cut);
                    message.DeletedFolders = entities.OfType<SecretFolder>().ToList();
                    message.AddedOrUpdatedFolders = movedEntities.OfType<SecretFolder>().ToList();
                    if (message.HasFolders)
                    {
                        await UpdateTreeAfterBulkCommand(message);
                    }

                    // With no folder selected, the items went to the repository root, so the
                    // repository is reselected.
                    if (targetFolder != null)
                    {
                        SetSelectedItem(targetFolder);
                        await TrackNodeExpansion(targetFolder, false);
                    }
                    else
                    {
                        SetSelectedItem(repository);
                        await TrackNodeExpansion(repository, false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                await _messageService.ShowErrorMessageToUser(ex.Message);
            }
        }
    }
}
