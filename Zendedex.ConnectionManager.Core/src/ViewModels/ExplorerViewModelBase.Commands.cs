/*
 * Each explorer command handler is adapted to the view model's working methods as a one-line call
 * that passes the matching argument. Some handlers wrap their call so the command gets back a
 * completed Task. The bulk copy and cut handlers first gather the selected items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// The explorer's commands are created (ExplorerViewModelBase.Constructor) from handler names no piece
    /// declares; each is joined here to the body that stands under another name.
    /// </summary>
    public abstract partial class ExplorerViewModelBase
    {
        /// <summary>Loads the next page of the content (the request's offset is the number of items shown).</summary>
        private async void LoadMoreAction() => await UpdateContent(false);

        private void CreateSecretAction() => Create.Execute(null);

        private void CreateSecretInCurrentFolderAction() => CreateInSelectedFolder.Execute(null);

        private void MultiAddFavoriteAction(RepositoryEntityViewModel item) => Favorite(item);

        private void MultiRemoveFavoriteAction(RepositoryEntityViewModel item) => Unfavorite(item);

        /// <summary>
        /// This is the predicate form, returning CanToggleFavorite's answer for the item.
        /// </summary>
        private bool ModelCanBeFavorited(RepositoryEntityViewModel item) => CanToggleFavorite(item);

        private void ItemSelectedAction(RepositoryEntityViewModel item) => SelectItem(item);

        private void UpdateSortingAction(UpdateModelSortingRequest request) => UpdateSorting(request);

        private void FilterChangedAction(string text) => FilterCommandRoutine(text);

        private void ReloadRepositoryFolderAction() => ReloadContent();

        private void RefreshSecretAction() => Refresh();

        private void ConnectAction() => LaunchConnectionToClickedItemAsync();

        private void LaunchSecretAction(SecretLauncher launcher) => LaunchWebSite(launcher);

        /// <summary>
        /// This handler is async void, so the command gets nothing to await. An exception raised
        /// after the await goes to the synchronization context instead of back to the caller.
        /// </summary>
        private async void DeleteSelectedItemAction() => await DeleteItems();

        /// <summary>
        /// Both edit handlers end in HandleCommandComplete and pass no item.
        /// </summary>
        private void EditSelectedItemAction() => HandleCommandComplete();

        private void EditSecretAction() => HandleCommandComplete();

        private void CancelSecretAccessRequestAction() => CancelSecretAccessRequest();

        private void CheckinAction() => CheckInSecret();

        private void CheckoutAction() => CheckoutSecret();

        private void ExportSelectedItemAction() => Export();

        private void CreateSshGroupAction() => AddSshGroup();

        private void SetSelectedItems(List<RepositoryEntityViewModel> items) => SelectItems(items);

        private void TriggerImport(ImportFileType importFileType) => Import(importFileType);

        /// <summary>
        /// Import runs synchronously inside TriggerImport. The returned Task is already complete,
        /// so awaiting it does not wait for anything Import starts.
        /// </summary>
        private Task ImportFromJsonAction() { TriggerImport(ImportFileType.Json); return Task.CompletedTask; }

        private Task ImportFromCsvAction() { TriggerImport(ImportFileType.Csv); return Task.CompletedTask; }

        private Task ImportFromRdpAction() { TriggerImport(ImportFileType.Rdp); return Task.CompletedTask; }

        private Task ImportFromRdcManAction() { TriggerImport(ImportFileType.RdcMan); return Task.CompletedTask; }

        private Task ImportFromDevolutionsAction() { TriggerImport(ImportFileType.Devolutions); return Task.CompletedTask; }

        private Task PasteAction() { Paste(); return Task.CompletedTask; }

        /// <summary>
        /// This takes Item1 of the bulk selection, drops null entries and passes true for copy.
        /// CutAction does the same with false.
        /// </summary>
        private async void CopyAction() => CopyOrCut((await GetItemsForBulkCommand()).Item1.Where(e => e != null).ToList(), true);

        private async void CutAction() => CopyOrCut((await GetItemsForBulkCommand()).Item1.Where(e => e != null).ToList(), false);
    }
}
