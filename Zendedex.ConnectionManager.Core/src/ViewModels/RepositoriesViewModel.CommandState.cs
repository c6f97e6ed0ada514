/*
 * Tracks the selected tree node and keeps command availability in step with it, as part of the
 * repositories view model. NodeSelection stores the sender as SelectedNode and calls
 * UpdateCommands, which re-queries each command's can-execute state and raises an interaction for
 * the view. The can-execute predicates read _selectedNode and IsSingleSelection. Messages about
 * changed connection settings or an unlocked repository reload the current level for the selected
 * node, then publish its repository and folder.
 */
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
            // Copies Repositories, adds the given item, sorts, and returns the item's position;
            // e.g. local "Beta" plus "Alpha" and the added "Gamma" give Beta, Alpha, Gamma, so
            // index 2. If the item is already in Repositories it appears twice and IndexOf returns
            // the first position.
            var results = Repositories.ToList();

            //treeview has been expanded or collapsed, backing model not updated
            results.Add(viewModel);

            // Ids containing the local constant get key 0, so local repositories come first, with
            // names sorted inside each group.
            var ordered = results
                .OrderBy(n => n.Id.Contains(ConnectionManagerConstants.LocalConstant) ? 0 : 1)
                .ThenBy(n => n.Name);

            return ordered.ToList().IndexOf(viewModel);
        }

        private async void OnRepositoryConnectionSettingsChanged(RepositoryConnectionSettingsChangedMessage message)
        {
            // The reload is awaited before publishing, so the published selection follows the
            // refreshed level.
            await LoadCurrentLevelAsync(SelectedNode, true);
            PublishSelectedFolder();
        }

        private async void OnRepositoryUnlocked(RepositoryUnlockedMessage message)
        {
            await LoadCurrentLevelAsync(SelectedNode, true);
            PublishSelectedFolder();
        }

        /// <summary>
        /// Publishes the repository and folder of the currently selected node
        /// </summary>
        private void PublishSelectedFolder()
        {
            // At most one of these casts succeeds; for any other node type both stay null and
            // nothing is published.
            var repository = _selectedNode as RepositoryViewModel;
            var folderViewModel = _selectedNode as FolderViewModel;
            SecretFolder folder = null;
            if (folderViewModel != null)
            {
                folder = folderViewModel.SecretFolder;
                // A folder node supplies its own folder and resolves its repository through its
                // RepositoryId.
                repository = _repositories[folderViewModel.RepositoryId];
            }

            if (repository != null)
                _messenger.Publish(new RepositoryFolderSelectedMessage(this, repository.Repository.Id, folder?.Id, true, false));
        }

        private void NodeSelection(object sender)
        {
            SelectedNode = sender as RepositoryEntityViewModel;
            // Commands are refreshed after each selection change so their enabled state follows
            // the new node.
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

            // Raised after the per-command notifications so the view can refresh anything else it
            // shows for commands.
            UpdateCommandsInteraction.Raise(new UpdateCommandsRequest());
        }

        private bool IsOnlineFolderSelected()
        {
            return _selectedNode is FolderViewModel && IsSingleSelection;
        }

        private bool CanUnlockRepository()
        {
            if (_selectedNode is RepositoryViewModel repository)
            {
                // A repository that is already unlocking cannot be unlocked again until that
                // finishes.
                return repository.IsLocked && !repository.IsUnlocking && IsSingleSelection;
            }

            return false;
        }

        private bool IsUnlockedNodeSelected()
        {
            if (_selectedNode is RepositoryViewModel repository)
            {
                return !repository.IsLocked;
            }

            // Any folder counts as unlocked; repositories qualify only when not locked.
            return _selectedNode is FolderViewModel;
        }


        private async void ShareFolderAsync()
        {
            await Task.Delay(0);
        }

    }
}
