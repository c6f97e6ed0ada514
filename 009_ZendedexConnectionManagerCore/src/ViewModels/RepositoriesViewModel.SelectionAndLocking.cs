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

		/// <summary>
		/// Setting the list clears IgnoreSelection, so a later selection change is processed again
		/// even if it was being skipped before.
		/// </summary>
		public List<RepositoryEntityViewModel> SelectedItems
		{
			get => c9371849ab65ec2ec2ca806f73cb4b50d;
			set
			{
				c9371849ab65ec2ec2ca806f73cb4b50d = value;
				IgnoreSelection = false;
				RaisePropertyChanged(() => SelectedItems);
			}
		}

		/// <summary>
		/// Null when nothing usable is selected: a folder resolves through its owning repository, a
		/// repository only while it is unlocked. Throws if a folder's RepositoryId has no entry in
		/// the map.
		/// </summary>
		private IRepositoryContentManager ContentManager
		{
			get
			{
				if (c98b41c5ca43a075a02d5519271eac208 is FolderViewModel folderViewModel)
				{
					return cf02df6402b51cd355e9cea14ee688554[folderViewModel.RepositoryId].ContentManager;
				}

				var rootRepoVm = c98b41c5ca43a075a02d5519271eac208 as RepositoryViewModel;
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
			var repositoryViewModel = c98b41c5ca43a075a02d5519271eac208 as RepositoryViewModel;

			// With a single tree node selected the focused node is used, otherwise the first item
			// of the multi-selection. A folder switches repositoryViewModel to the repository that
			// owns it.
			var firstNode = c0fec99c740f415cff41f3f08bb4c077f ? c98b41c5ca43a075a02d5519271eac208 : SelectedItems?.FirstOrDefault();
			if (firstNode is FolderViewModel firstFolder)
				cf02df6402b51cd355e9cea14ee688554.TryGetValue(firstFolder.RepositoryId, out repositoryViewModel);


		    // If the selection is not a folder, the && stops before repositoryViewModel is read.
		    // When it is a folder whose repository is missing from the map, TryGetValue leaves the
		    // value null.
		    CanCopy = firstNode is FolderViewModel && (repositoryViewModel?.IsLocalRepository ?? false);
			// Modify needs copy rights plus a single selected node. For example, a local folder in
			// a multi-selection can be copied but not modified.
			CanModify = CanCopy && c0fec99c740f415cff41f3f08bb4c077f;
			// Add is also allowed when a single local repository node is selected, not only a
			// folder.
			CanAdd = CanModify || c0fec99c740f415cff41f3f08bb4c077f && (repositoryViewModel?.IsLocalRepository ?? false);

			// Favourite and unfavourite are offered whenever at least one selected folder would
			// change state, so a mixed selection enables both.
			CanFavorite = firstNode is FolderViewModel &&
				(c0fec99c740f415cff41f3f08bb4c077f ? !firstNode.IsFavorite : (SelectedItems?.Any(x => !x.IsFavorite) ?? false));

			CanUnfavorite = firstNode is FolderViewModel &&
				(c0fec99c740f415cff41f3f08bb4c077f ? firstNode.IsFavorite : (SelectedItems?.Any(x => x.IsFavorite) ?? false));

			// Secrets can only be created in non-local repositories, and only when a content
			// manager exists, so locked repositories are excluded.
			CanCreateSecret = c0fec99c740f415cff41f3f08bb4c077f && repositoryViewModel != null && ContentManager != null && !repositoryViewModel.IsLocalRepository;

			// Paste needs clipboard data and add rights together.
			CanPaste = cd3c71a6b14f8a5ed49a8c67f6772ba0c.HasData && CanAdd;

            UpdateCommands();
		}

		/// <summary>
		/// Returns entities and view models for bulk actions. A single selected node takes
		/// precedence over the multi-selection. With neither, the entity list is empty, but the
		/// view-model list keeps SelectedItems as it is, even if that is null.
		/// </summary>
		public Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>> GetItemsForBulkCommand()
		{
			var listOfViewModels = SelectedItems;
			List<SecretRepositoryEntity> listOfEntities;

			if (c98b41c5ca43a075a02d5519271eac208 != null && c0fec99c740f415cff41f3f08bb4c077f)
			{
				listOfViewModels = new List<RepositoryEntityViewModel> { c98b41c5ca43a075a02d5519271eac208 };
				listOfEntities = new List<SecretRepositoryEntity> { c98b41c5ca43a075a02d5519271eac208.Entity };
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
			cf02df6402b51cd355e9cea14ee688554[message.RepositoryId].UpdateModelByDeletingFolder(message.FolderId);
		}

		/// <summary>
		/// True attaches this view model's commands to the shared target, and false detaches them
		/// all by setting them to null.
		/// </summary>
		private void OnAppInLockedMode(bool obj)
		{
			if (obj)
			{
				c4461da4d6cf88a74e170fba10130a28f.CreateFolderCommand = CreateFolderCommand;
				c4461da4d6cf88a74e170fba10130a28f.DeleteSelectedItemCommand = DeleteFolderCommand;
				c4461da4d6cf88a74e170fba10130a28f.CutCommand = CutCommand;
				c4461da4d6cf88a74e170fba10130a28f.CopyCommand = CopyCommand;
				c4461da4d6cf88a74e170fba10130a28f.PasteCommand = PasteCommand;
				c4461da4d6cf88a74e170fba10130a28f.CreateSecretCommand = CreateSecretCommand;
			}
			else
			{
				c4461da4d6cf88a74e170fba10130a28f.CreateFolderCommand = null;
				c4461da4d6cf88a74e170fba10130a28f.DeleteSelectedItemCommand = null;
				c4461da4d6cf88a74e170fba10130a28f.CutCommand = null;
				c4461da4d6cf88a74e170fba10130a28f.CopyCommand = null;
				c4461da4d6cf88a74e170fba10130a28f.PasteCommand = null;
				c4461da4d6cf88a74e170fba10130a28f.CreateSecretCommand = null;
			}
		}

        /// <summary>
        /// Resets the counter, clears the tree and publishes an empty folder selection, so
        /// listeners drop their current selection.
        /// </summary>
        private void OnLocalStorageUnloadedMessage(LocalStorageUnloadedMessage message)
		{
			IsAppInLockedMode = true;
			c92d19fa55f74fde24fa4844cfedd5b45 = 0;
            Repositories = new MvxObservableCollection<RepositoryViewModel>();
            var routerMessage = new RepositoryFolderSelectedMessage(this, null, null, false, false);
            cf7665ecab0560a3022c5bb5d76f39807.Publish(routerMessage);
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
				cf02df6402b51cd355e9cea14ee688554[obj.RepositoryId].GetParents(obj)
			});
		}

		private void OnSelectTreeViewNodeInteractionResult(FolderViewModel obj)
		{
			SelectTreeViewNodeInteraction.Raise(new SelectTreeViewNodeRequest
			{
				NodeViewModel = obj,
				ParentModels =
				cf02df6402b51cd355e9cea14ee688554[obj.RepositoryId].GetParents(obj)
			});
		}

		private void OnSelectSidebarNodeInteractionResult(Type obj)
		{
			if (c98b41c5ca43a075a02d5519271eac208 != null)
			{
				SelectTreeViewNodeInteraction.Raise(new SelectTreeViewNodeRequest
				{
					NodeViewModel = c98b41c5ca43a075a02d5519271eac208,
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
			// Throws if the id is unknown. The replacement keeps the same index in the tree and
			// the same key in the map.
			var oldRepository = cf02df6402b51cd355e9cea14ee688554[message.RepositoryId];

			var emptyRepository = cc75f14f003a56deced92c92f4a1834e0.Map<RepositoryViewModel>(c27062a40e871cdab7625cc3f257e89d2.GetRepository(oldRepository.Id));

			Repositories[Repositories.IndexOf(oldRepository)] = emptyRepository;
			cf02df6402b51cd355e9cea14ee688554[emptyRepository.Id] = emptyRepository;


			// The node was stored under this id just above, so it is found unless the Id is
			// changed on the way.
			var newSelectionNode = cf02df6402b51cd355e9cea14ee688554.Values.FirstOrDefault(x => x.Id == emptyRepository.Id);


			if (newSelectionNode != null)
				OnSelectTreeViewNodeInteractionResult(newSelectionNode);
		}

		private void OnRepositoryUnlockingStartedMessage(RepositoryUnlockingStartedMessage message)
		{
			var oldRepository = cf02df6402b51cd355e9cea14ee688554[message.RepositoryId];

			oldRepository.IsUnlocking = true;

			// On the Mac app the item is reassigned into its slot, presumably to raise a replace
			// notification, instead of only setting the flag.
			if (!c5cdb7fa0f6b8d3229f6ff59fa5722eb0.IsMacApp)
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
			var oldRepository = cf02df6402b51cd355e9cea14ee688554[message.RepositoryId];
			var emptyRepository = cc75f14f003a56deced92c92f4a1834e0.Map<RepositoryViewModel>(c27062a40e871cdab7625cc3f257e89d2.GetRepository(oldRepository.Id));

			// The selection is captured before the swap, because replacing the item can change
			// SelectedNode.
			var currentSelection = SelectedNode;

			Repositories[Repositories.IndexOf(oldRepository)] = emptyRepository;
			cf02df6402b51cd355e9cea14ee688554[emptyRepository.Id] = emptyRepository;

			if (currentSelection != null && currentSelection.Id == emptyRepository.Id)
			{
				OnSelectTreeViewNodeInteractionResult(emptyRepository);
			}
		}

		#endregion
	}
}
