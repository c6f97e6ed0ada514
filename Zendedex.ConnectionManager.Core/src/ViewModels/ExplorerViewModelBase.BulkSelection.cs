/*
 * Tracks the explorer's current selection: a selected secret-server secret first has its access
 * permissions refreshed under a wait state, then the selection is split into secret and folder
 * properties. Bulk commands gather their targets from checked grid items or from the current
 * selection, and return them paired with their underlying entities.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <seealso cref="TabViewModelBase" />
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        private async void UpdateSelection()
        {
            // The permission check is awaited before SelectedSecret is assigned, so the secret is
            // only published once its access has been evaluated.
            if (selectedItem is SecretServerSecretViewModel)
            {
                //Evaluate ACL
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await UpdatePermissionForAccess((SecretServerSecretViewModel)selectedItem);
                }
            }

            // An item that is not a SecretViewModel leaves SelectedSecret null, and the same holds
            // for FolderViewModel, so both properties are reassigned on every selection change.
            SelectedSecret = selectedItem as SecretViewModel;
            SelectedFolder = selectedItem as FolderViewModel;
        }

        protected async Task<Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>> GetItemsForBulkCommand()
        {
            //Entity bulk action could be from grid or menu selection
            var entities = new List<RepositoryEntityViewModel>();
            var selectedItems = new List<RepositoryEntityViewModel>();

            // Checked grid items take priority over the single or multiple selection.
            if (!entities.Any() && AreCheckedItems)
            {
                //Nothing from grid thats checked so get general selected items
                var itemList = await GetListOfSelectedGridItems();

                selectedItems.AddRange(itemList);
            }
            else
            {
                // A multi-select leaves no single item: its list is taken instead.
                selectedItems.AddRange(SelectedItem == null && SelectedItems != null ? SelectedItems : new List<RepositoryEntityViewModel> { SelectedItem });
            }
            
            var viewModels = selectedItems as IList<RepositoryEntityViewModel> ?? selectedItems.ToList();
            // If neither SelectedItem nor SelectedItems is set, the list holds one null, which
            // maps to a null entity instead of throwing.
            var entityModels = viewModels.Select(e => e?.Entity).ToList();

            // Both lists stay index-aligned, so entity i belongs to view model i.
            return new Tuple<List<SecretRepositoryEntity>, List<RepositoryEntityViewModel>>(entityModels, viewModels.ToList());
        }
    }
}
