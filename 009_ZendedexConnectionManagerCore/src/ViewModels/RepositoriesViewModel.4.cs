using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage.Models;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Represents a ViewModel for the main vault construct
    /// </summary>
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Gets the specified items index in the list view, when provided a viewmodel
        /// </summary>
        /// <param name="viewModel">The view model represented in the treeview</param>
        /// <returns>Index in the overall flattened list of items in the list view</returns>
        private int GetCollectionViewModelIndex(RepositoryViewModel viewModel)
        {
            // The returned index counts local repositories first, then the rest, each group
            // ordered by display name, so it matches the order the tree shows.
            var results = Repositories.ToList();

            //treeview has been expanded or collapsed, backing model not updated
            results.Add(viewModel);

            // Sorting by 0 or 1 puts any entry whose Id contains the local constant ahead of
            // remote ones; for example local "B", remote "A" and local "C" order as B, C, A.
            var ordered = results
                .OrderBy(n => n.Id.Contains(ConnectionManagerConstants.LocalConstant) ? 0 : 1)
                .ThenBy(n => n.Name);

            // If the view model was already in Repositories it now appears twice, and IndexOf
            // returns the first match.
            return ordered.ToList().IndexOf(viewModel);
        }

        private async void OnRepositoryConnectionSettingsChanged(RepositoryConnectionSettingsChangedMessage message)
        {
            // Reloads the selected node's level, then restores the navigation selection so the
            // tree keeps pointing at the same item after the rebuild.
            await LoadCurrentLevelAsync(SelectedNode, true);
            _navigationService.SetCurrentAsSelected();
        }

        private async void OnRepositoryUnlocked(RepositoryUnlockedMessage message)
        {
            await LoadCurrentLevelAsync(SelectedNode, true);
            _navigationService.SetCurrentAsSelected();
        }

        /// <summary>
        /// Handles keeping the currently selected item synced with the treeview
        /// </summary>
        /// <param name="sender">Triggering treeview node</param>
        private async void OnExplorerNodesLoaded(object sender)
        {
            // The selection must be stored and command availability refreshed before the level is
            // logged.
            NodeSelection(sender);
            await LogLevelOrNothingAsync();
        }

        /// <summary>
        /// Publishes the repository and folder of the currently selected node
        /// </summary>
        private void PublishSelectedFolder()
        {
            // A repository node is published with a null folder id; for a folder node the
            // repository is looked up by the folder's RepositoryId.
            var repository = c98b41c5ca43a075a02d5519271eac208 as RepositoryViewModel;
            var folderViewModel = c98b41c5ca43a075a02d5519271eac208 as FolderViewModel;
            SecretFolder folder = null;
            if (folderViewModel != null)
            {
                folder = folderViewModel.SecretFolder;
                repository = cf02df6402b51cd355e9cea14ee688554[folderViewModel.RepositoryId];
            }

            // Nothing is published when the selection is neither a repository nor a folder, or
            // when the folder's repository lookup yields null.
            if (repository != null)
                cf7665ecab0560a3022c5bb5d76f39807.Publish(new RepositoryFolderSelectedMessage(this, repository.Repository.Id, folder?.Id, true, false));
        }

        private void NodeSelection(object sender)
        {
            // A sender that is not a RepositoryEntityViewModel clears the selection to null, so
            // every command re-evaluates against no selection.
            SelectedNode = sender as RepositoryEntityViewModel;
            UpdateCommands();
        }

        private void UpdateCommands()
        {
            //update commands, may be a better way to do this
            CreateFolderCommand.RaiseCanExecuteChanged();
            DeleteFolderCommand.RaiseCanExecuteChanged();
            CreateRdpSecretCommand.RaiseCanExecuteChanged();
            CreateSshSecretCommand.RaiseCanExecuteChanged();
            CopyCommand.RaiseCanExecuteChanged();
            CutCommand.RaiseCanExecuteChanged();
            PasteCommand.RaiseCanExecuteChanged();
            CreateSshGroupCommand.RaiseCanExecuteChanged();

            // The view is notified after the commands so that it reads the updated CanExecute
            // states.
            UpdateCommandsInteraction.Raise(new UpdateCommandsRequest());
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Bug", "S3168:\"async\" methods should not return \"void\"", Justification = "treeview")]
        private async void LoadLevel()
        {
            // Logs in first when the flag is false, then loads the current level.
            if (c0fec99c740f415cff41f3f08bb4c077f == false) DataLogin();
            await LoadCurrentLevelAsync();
        }

        private bool IsOnlineFolderSelected()
        {
            // A folder counts as online only when the flag is also true; a selected repository
            // never does.
            return c98b41c5ca43a075a02d5519271eac208 is FolderViewModel && c0fec99c740f415cff41f3f08bb4c077f;
        }

        private bool CanUnlockRepository()
        {
            if (c98b41c5ca43a075a02d5519271eac208 is RepositoryViewModel repository)
            {
                // Unlock stays unavailable while an unlock is already running, so a second unlock
                // cannot start on the same repository.
                return repository.IsLocked && !repository.IsUnlocking && c0fec99c740f415cff41f3f08bb4c077f;
            }

            return false;
        }

        private bool IsUnlockedNodeSelected()
        {
            if (c98b41c5ca43a075a02d5519271eac208 is RepositoryViewModel repository)
            {
                return !repository.IsLocked;
            }

            // Any folder counts as unlocked; no lock state is checked for folders.
            return c98b41c5ca43a075a02d5519271eac208 is FolderViewModel;
        }

        private async void OnExplorerFolderRefreshed(ExplorerFolderRefreshedMessage message)
        {
            SetRepositoriesOnView();
        }


        /// <summary>
        /// Imports items of the given type, if logged in
        /// </summary>
        /// <param name="type">what type of import item(s)</param>
        private async Task ImportAsync(ImportFileType type)
        {
            // Without the flag the import stops at the login screen, and the selected node is not
            // refreshed.
            if (!c0fec99c740f415cff41f3f08bb4c077f)
            {
                UserPrompts.WarningMessage("Token has expired; please log back in.");
                _navigationService.NavigateToLogin();
                return;
            }

            // A cancel here returns before any import starts, which also skips the refresh at the
            // end.
            if (await ImportSelectRepositoryConfirmationAsync() == ImportCancelConfirmation.Cancel) return;

            try
            {
                //import
                await _navigationService.ImportDataAsync(type);
            }
            catch (SecretFolderCreatedSuccessException e)
            {
                // This exception marks a success, so it is only logged and the user sees no
                // prompt.
                LogService.Info(e.Message);
            }
            catch (SecretFolderCreateFailedException ex)
            {
                UserPrompts.ErrorMessage($"Unable to determine what folder to add your {type} secret to." +
                    $"Please create a new folder and confirm it appears in the treeview with a green  color. Then try copying and pasting your {type} secret into that new folder. " +
                    $"Check the {Brand.Current.ReleaseName} Logs for more details.");
            }
            catch (ImportFileValidationException ex) when (ex.InnerException is ValidationException vex)
            {
                // Only the first validation error is shown to the user.
                var error = vex.Errors.FirstOrDefault();
                UserPrompts.ErrorMessage(error.ErrorMessage);
            }
            catch (Exception e)
            {
                LogService.ErrorException(e.Message, e);
                UserPrompts.ErrorMessage($"Failed to import {type} file. Please verify you have used the correct {type}. Check the {Brand.Current.ReleaseName} Logs for details.");
            }

            //finish
            await RefreshSelectedNodeAsync();
        }

        private async void ShareFolderAsync()
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// AKA paste 
        /// </summary>
        /// <param name="arg"></param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "MA0004:Use Task.ConfigureAwait", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Bug", "S3168:\"async\" methods should not return \"void\"", Justification = "<Pending>")]
        private async void AddFolder(object arg)
        {
            //remote
            if (SelectedNode is FolderViewModel vm && !vm.Repository.Entity.IsLocal)
            {
                // Returns before any folder is posted when the target folder cannot be written to.
                if (!vm.Repository.Entity.IsLocal &&
                    !await _navigationService.SubFolderIsWriteable(vm)) return;

                // Each pasted item becomes one child folder named "Text (DisplayName)"; with no
                // items a single "(New Folder)" is created.
                if (arg is ICollection<IDataObject> dataObjects && dataObjects.Count > 0)
                {
                    foreach (var data in dataObjects)
                    {
                        //default property is remote
                        try
                        {
                            // A failure on one item is logged and the loop moves on, so the other
                            // items are still created.
                            vm.Repository.Rest.SecretFolderPost(new SecretFolder()
                            {
                                Name = data.Text + " (" + data.DisplayName + ")",
                                ParentFolderId = vm.SecretFolder.Id
                            });
                        }
                        catch(Exception e)
                        {
                            LogService.ErrorException(e.Message, e);
                        }
                    }
                }
                else
                {
                    // This single post has no catch, unlike the per-item posts above, so its
                    // exception leaves the method and the refresh after it is skipped.
                    vm.Repository.Rest.SecretFolderPost(new SecretFolder()
                    {
                        Name = "(New Folder)",
                        ParentFolderId = vm.SecretFolder.Id
                    });
                }
                // The tree is refreshed after every post is issued, and then completion of the
                // folder refresh is signalled.
                await RefreshSelectedNodeAsync();
                ExplorerFolderRefreshComplete();
                return;
            }

            //local
            var localStorage = _navigationService.GetRepositoryViewModelForNodeType<LocalStorageRepo>();
            switch (SelectedNode)
            {
                case FolderViewModel fvm:
                {
                    // Under a local folder, new folders take the selected folder's id as their
                    // parent.
                    var localFolderId = fvm.SecretFolder.Id;

                    if (arg is ICollection<IDataObject> dataObjects && dataObjects.Count > 0)
                    {
                        foreach (var data in dataObjects)
                        {
                            //repository factory will call save
                            localStorage.Repository.CreateOrUpdate(new SecretFolder()
                            {
                                Name = data.Text + " (" + data.DisplayName + ")",
                                ParentFolderId = localFolderId //selected item
                            });
                        }
                    }
                    else
                    {
                        // The default folder goes through the navigation service here, while
                        // pasted items go straight to local storage.
                        _navigationService.CreateFolderAsync(ConnectionManagerConstants.NewFolderName(), localFolderId);
                    }

                    // This follow-up runs only for a selected folder, not for a selected
                    // repository.
                    await EnsureLocalFilePathIsRespectedAsync(fvm);


                    break;
                }
                case RepositoryViewModel rvm:
                {
                    // Under a repository node, the repository's own Id is used as the parent
                    // folder id, so the new folders sit at its top level.
                    var localFolderId = rvm.Id;

                    if (arg is ICollection<IDataObject> dataObjects && dataObjects.Count > 0)
                    {
                        foreach (var data in dataObjects)
                        {
                            //repository factory will call save
                            localStorage.Repository.CreateOrUpdate(new SecretFolder()
                            {
                                Name = data.Text + " (" + data.DisplayName + ")",
                                ParentFolderId = localFolderId //selected item
                            });
                        }
                    }
                    else
                    {
                        //repository factory will call save
                        localStorage.Repository.CreateOrUpdate(new SecretFolder()
                        {
                            Name = ConnectionManagerConstants.NewFolderName(),
                            ParentFolderId = localFolderId //selected item
                        });
                    }
                    break;
                }
            }
            
            // If the selection is neither a folder nor a repository nothing is created, but the
            // refresh and completion signal still run.
            await RefreshSelectedNodeAsync();
            ExplorerFolderRefreshComplete();
        }
    }
}
