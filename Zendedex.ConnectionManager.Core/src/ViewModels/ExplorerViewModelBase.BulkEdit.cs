/*
 * Runs a bulk edit on the items chosen for a bulk command, then puts each edited item into the
 * shown content and reloads it. GetItemsForBulkCommand supplies paired lists of models and view
 * models. The edits go through a content manager, and the results are mapped back to view models
 * by position. Errors are shown to the user and logged rather than thrown, since an async void
 * method has no caller to catch them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
		private async void HandleCommandComplete()
		{
			try
			{
				Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>> entities = await GetItemsForBulkCommand();
				List<SecretRepositoryEntity> items = entities.Item1; // models
				List<RepositoryEntityViewModel> itemsVM = entities.Item2.ToList(); // view models

				// If no ContentManager is set, one is resolved from the scope by the type of the
				// selected item's repository: the local manager for Local, the Secret Server
				// manager for any other type.
				IRepositoryContentManager contentManager = ContentManager ?? (repositoriesProvider.GetRepository(selectedItem.RepositoryId).Type == SecretRepositoryType.Local ? (IRepositoryContentManager)scope.Resolve<ILocalRepositoryContentManager>() : scope.Resolve<ISecretServerRepositoryContentManager>());

				// Edit the items, and re-select if the action succeeds.
				var editResult = await contentManager.EditItems(items);

				// A null or empty edit result skips all updating and reloading.
				if (editResult != null && editResult.Count > 0)
				{
					using (AppWaitState waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
					{
						List<RepositoryEntityViewModel> editResultVM = editResult.Select(ToEditedEntityViewModel).ToList();

						// Go through each updated result and set the new value for reloading the content.
						for (int i = 0; i < items.Count; i++)
						{
							RepositoryEntityViewModel entityViewModel = itemsVM[i];
							// Results are paired with the originals by index, so the edit result
							// must hold at least as many entries as items, in the same order.
							RepositoryEntityViewModel matchedEntityViewModel = editResultVM[i];
							SecretRepositoryEntity matchedEntity = matchedEntityViewModel.Entity;

							// If the names also matched, then replace the entry in the content with the new entity details.
							if (entityViewModel.Name == matchedEntity.Name)
							{
								int index = content.IndexOf(entityViewModel);
								if (index != -1)
								{
									Content[index] = matchedEntityViewModel;

									index = itemsVM.IndexOf(entityViewModel);
									if (index != -1)
										itemsVM[index] = matchedEntityViewModel;
								}
							}

							// Folders publish the rename message whether or not the names matched,
							// using the original view model's Id.
							if (entityViewModel is FolderViewModel)
								messenger.Publish(new ExplorerFolderRenamedMessage(this, matchedEntityViewModel.RepositoryId, entityViewModel.Id));
						}

						// Reload the content, showing the first saved result.
						await ReloadContentToShowEntity(editResult.FirstOrDefault(), false);
					}
				}
			}
			catch (Exception ex)
			{
				// The user sees only the message, while the log gets the full exception.
				await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
				log.Error(string.Format(SecretServerConstants.LogMessages.ExplorerFormatError, ex));
			}
		}
    }
}
