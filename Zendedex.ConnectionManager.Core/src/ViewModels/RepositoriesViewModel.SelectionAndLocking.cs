/*
 * Turns the current tree selection into the Can* flags that enable commands, and keeps the
 * repository tree in step with lock, unlock and storage messages. UpdatePossibilities reads
 * _selectedNode or SelectedItems and finds the owning repository through the _repositories map.
 * GetItemsForBulkCommand hands the same selection to bulk commands as paired entity and view model
 * lists. The message handlers swap entries in both Repositories and _repositories so the two
 * agree, then raise tree interactions so the view selects or expands the matching node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
	public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
	{
		#region Properties

		public List<RepositoryEntityViewModel> SelectedItems
		{
			get => _selectedItems;
			set
			{
				_selectedItems = value;
				// Any assignment clears IgnoreSelection, even if the same list is assigned again.
				IgnoreSelection = false;
				RaisePropertyChanged(() => SelectedItems);
			}
		}

		/// <summary>
		/// Returns the content manager of the repository owning a selected folder, or of a selected
		/// unlocked root repository; a locked root, another node type or no selection gives null.
		/// </summary>
		private IRepositoryContentManager ContentManager
		{
			get
			{
				if (_selectedNode is FolderViewModel folderViewModel)
				{
					return _repositories[folderViewModel.RepositoryId].ContentManager;
				}

				var rootRepoVm = _selectedNode as RepositoryViewModel;
				if (rootRepoVm != null && !rootRepoVm.IsLocked)
				{
					return rootRepoVm.ContentManager;
				}

				return null;
			}
		}

		#endregion

		/// <summary>
		/// Instead of having command.CanExecute subscribed to every view model change we update CanExecute property right after selection change.
		/// All commands depend on CanExecute property.
		/// </summary>
		public void UpdatePossibilities()
		{
			var repositoryViewModel = _selectedNode as RepositoryViewModel;

			// In multi-selection only the first selected item is checked; for a folder the
			// repository is found by its RepositoryId, and a failed TryGetValue leaves
			// repositoryViewModel null.
			var firstNode = IsSingleSelection ? _selectedNode : SelectedItems?.FirstOrDefault();
			if (firstNode is FolderViewModel firstFolder)
				_repositories.TryGetValue(firstFolder.RepositoryId, out repositoryViewModel);


		    // Because && binds tighter than ||: a single folder in a local repository gives
		    // CanCopy, CanModify and CanAdd all true; a single local root repository gives only
		    // CanAdd; several local folders give CanCopy alone.
		    CanCopy = firstNode is FolderViewModel && (repositoryViewModel?.IsLocalRepository ?? false);
			CanModify = CanCopy && IsSingleSelection;
			CanAdd = CanModify || IsSingleSelection && (repositoryViewModel?.IsLocalRepository ?? false);

			// In multi-selection favoriting is offered if at least one item is not a favorite and
			// unfavoriting if at least one is, so a mixed selection enables both.
			CanFavorite = firstNode is FolderViewModel &&
				(IsSingleSelection ? !firstNode.IsFavorite : (SelectedItems?.Any(x => !x.IsFavorite) ?? false));

			CanUnfavorite = firstNode is FolderViewModel &&
				(IsSingleSelection ? firstNode.IsFavorite : (SelectedItems?.Any(x => x.IsFavorite) ?? false));

			// Secret creation needs a single selection in a non-local repository whose content
			// manager is available, which rules out a locked root repository.
			CanCreateSecret = IsSingleSelection && repositoryViewModel != null && ContentManager != null && !repositoryViewModel.IsLocalRepository;

			// Paste needs clipboard data and the same conditions as adding.
			CanPaste = _copyPasteManager.HasData && CanAdd;

            // Runs last so the commands see the flags just computed.
            UpdateCommands();
		}

		public Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>> GetItemsForBulkCommand()
		{
			var listOfViewModels = SelectedItems;
			List<SecretRepositoryEntity> listOfEntities;

			// A single selection takes priority; otherwise a null or empty SelectedItems gives an
			// empty entity list while the view model list stays as SelectedItems, possibly null.
			if (_selectedNode != null && IsSingleSelection)
			{
				listOfViewModels = new List<RepositoryEntityViewModel> { _selectedNode };
				listOfEntities = new List<SecretRepositoryEntity> { _selectedNode.Entity };
			}
			else
			{
				listOfEntities = !SelectedItems.IsNullOrEmpty() ?
					SelectedItems.Select(x => x.Entity).ToList() : new List<SecretRepositoryEntity>();
			}

			return new Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>(
				listOfEntities,
				listOfViewModels);
		}

		#region Event handlers

		private void OnExplorerFolderDeletedMessage(ExplorerFolderDeletedMessage message)
		{
			_repositories[message.RepositoryId].UpdateModelByDeletingFolder(message.FolderId);
		}

		private void OnAppInLockedMode(bool obj)
		{
			// True hands this view model's commands to the shared app menu; false sets every one
			// of them to null.
			if (obj)
			{
				_appMenuSharedCommandManager.CreateFolderCommand = CreateFolderCommand;
				_appMenuSharedCommandManager.DeleteSelectedItemCommand = DeleteFolderCommand;
				_appMenuSharedCommandManager.CutCommand = CutCommand;
				_appMenuSharedCommandManager.CopyCommand = CopyCommand;
				_appMenuSharedCommandManager.PasteCommand = PasteCommand;
				_appMenuSharedCommandManager.CreateSecretCommand = CreateSecretCommand;
			}
			else
			{
				_appMenuSharedCommandManager.CreateFolderCommand = null;
				_appMenuSharedCommandManager.DeleteSelectedItemCommand = null;
				_appMenuSharedCommandManager.CutCommand = null;
				_appMenuSharedCommandManager.CopyCommand = null;
				_appMenuSharedCommandManager.PasteCommand = null;
				_appMenuSharedCommandManager.CreateSecretCommand = null;
			}
		}

        private void OnLocalStorageUnloadedMessage(LocalStorageUnloadedMessage message)
		{
			// Resets to locked mode, zeroes the lock counter, empties the tree and publishes a
			// folder selection with null arguments to listeners.
			IsAppInLockedMode = true;
			_lockedRepositoriesCount = 0;
            Repositories = new MvxObservableCollection<RepositoryViewModel>();
            var routerMessage = new RepositoryFolderSelectedMessage(this, null, null, false, false);
            _messenger.Publish(routerMessage);
		}

		private void OnSigninCanceledMessage(SigninCanceledMessage message)
		{
			IsAppInLockedMode = true;
		}

		private void OnExpandTreeViewNodeInteractionResult(FolderViewModel obj)
		{
			ExpandTreeViewNodeInteraction.Raise(new ExpandTreeViewNodeRequest
			{
				NodeViewModel = obj,
				ParentModels =
				_repositories[obj.RepositoryId].GetParents(obj)
			});
		}

		private void OnSelectTreeViewNodeInteractionResult(FolderViewModel obj)
		{
			SelectTreeViewNodeInteraction.Raise(new SelectTreeViewNodeRequest
			{
				NodeViewModel = obj,
				ParentModels =
				_repositories[obj.RepositoryId].GetParents(obj)
			});
		}

		private void OnSelectSidebarNodeInteractionResult(Type obj)
		{
			if (_selectedNode != null)
			{
				// Reselects the current node together with the sidebar type and asks for the
				// selection to be cleared; without a selected node nothing is raised.
				SelectTreeViewNodeInteraction.Raise(new SelectTreeViewNodeRequest
				{
					NodeViewModel = _selectedNode,
					SidebarNodeModel = obj,
					ClearSelection = true
				});
			}
		}

		private void OnExpandTreeViewNodeInteractionResult(RepositoryViewModel obj)
		{
			ExpandTreeViewNodeInteraction.Raise(new ExpandTreeViewNodeRequest
			{
				NodeViewModel = obj
			});
		}

		private void OnSelectTreeViewNodeInteractionResult(RepositoryViewModel obj)
		{
			SelectTreeViewNodeInteraction.Raise(new SelectTreeViewNodeRequest()
			{
				NodeViewModel = obj
			});
		}

		private void OnRepositoryLockedMessage(RepositoryLockedMessage message)
		{
			var oldRepository = _repositories[message.RepositoryId];

			// A freshly mapped view model from the provider replaces the old one at the same index
			// in Repositories and under the same id in the map.
			var emptyRepository = _mapper.Map<RepositoryViewModel>(_secretRepositoriesProvider.GetRepository(oldRepository.Id));

			Repositories[Repositories.IndexOf(oldRepository)] = emptyRepository;
			_repositories[emptyRepository.Id] = emptyRepository;


			// Finds the instance just stored and selects it in the tree.
			var newSelectionNode = _repositories.Values.FirstOrDefault(x => x.Id == emptyRepository.Id);


			if (newSelectionNode != null)
				OnSelectTreeViewNodeInteractionResult(newSelectionNode);
		}

		private void OnRepositoryUnlockingStartedMessage(RepositoryUnlockingStartedMessage message)
		{
			var oldRepository = _repositories[message.RepositoryId];

			oldRepository.IsUnlocking = true;

			// Off Mac the flag is set on the instance already in the list; on Mac the slot is
			// reassigned the same instance, so the collection raises a replace notification.
			if (!_appSettings.IsMacApp)
			{
				Repositories[Repositories.IndexOf(oldRepository)].IsUnlocking = true;
			}
			else
			{
				Repositories[Repositories.IndexOf(oldRepository)] = oldRepository;
			}
		}

		private void OnRepositoryUnlockingCanceledMessage(RepositoryUnlockingCanceledMessage message)
		{
			var oldRepository = _repositories[message.RepositoryId];
			var emptyRepository = _mapper.Map<RepositoryViewModel>(_secretRepositoriesProvider.GetRepository(oldRepository.Id));

			// Selection is captured before the swap, and the rebuilt repository is reselected only
			// if it was the one selected.
			var currentSelection = SelectedNode;

			Repositories[Repositories.IndexOf(oldRepository)] = emptyRepository;
			_repositories[emptyRepository.Id] = emptyRepository;

			if (currentSelection != null && currentSelection.Id == emptyRepository.Id)
			{
				OnSelectTreeViewNodeInteractionResult(emptyRepository);
			}
		}

		#endregion
	}
}
