/*
 * Keeps the explorer's command availability in step with the current selection and reloads the
 * entity list when sorting, searching or check-in changes it. UpdateCommands refreshes the
 * selection, re-queries every command's CanExecute state and notifies the menu-state properties.
 * The Can* predicates read the shared selectedItem and selectedItems fields and, for Secret Server
 * secrets, their AccessSecretError state. Reloads all go through LoadEntitiesAsync, which uses the
 * paged request built by CreateRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Constants = Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>Обновляет команды.</summary>
        protected virtual void UpdateCommands()
        {
            // The selection is refreshed first so that the CanExecute checks raised below see the
            // current selection.
            UpdateSelection();
            CheckinCommand.RaiseCanExecuteChanged();
            CheckoutCommand.RaiseCanExecuteChanged();
            ConnectCommand.RaiseCanExecuteChanged();
            EditSelectedItemCommand.RaiseCanExecuteChanged();
            DeleteSelectedItemCommand.RaiseCanExecuteChanged();
            UnlockSecretCommand.RaiseCanExecuteChanged();
            CancelSecretAccessRequestCommand.RaiseCanExecuteChanged();
            CopyCommand.RaiseCanExecuteChanged();
            CutCommand.RaiseCanExecuteChanged();
            PasteCommand.RaiseCanExecuteChanged();
            CreateSecretCommand.RaiseCanExecuteChanged();
            CreateSecretInCurrentFolderCommand.RaiseCanExecuteChanged();
            // Lets the view refresh commands it manages itself, alongside the view-model commands.
            UpdateCommandsInteraction.Raise(new UpdateCommandsRequest());
            ExportSelectedItemCommand.RaiseCanExecuteChanged();
            MultiAddFavoriteCommand.RaiseCanExecuteChanged();
            MultiRemoveFavoriteCommand.RaiseCanExecuteChanged();
            CreateSshGroupCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(() => CheckOutMenuItemEnabled);
            RaisePropertyChanged(() => CancelRequestMenuItemEnabled);
            RaisePropertyChanged(() => CheckInMenuItemEnabled);
            RaisePropertyChanged(() => CheckOutMenuItemAsDefault);
            RaisePropertyChanged(() => CancelRequestMenuItemAsDefault);
        }

        private void SelectItems(List<RepositoryEntityViewModel> items)
        {
            SelectedItems = items;
            // A non-empty multi-selection clears the single SelectedItem; an empty list leaves the
            // current single selection in place.
            SelectedItem = items.Count > 0 ? null : selectedItem;
        }

        private async void UpdateModelSorting()
        {
            await LoadEntitiesAsync();
        }

        private async void UpdateModelSorting(UpdateModelSortingRequest request)
        {
            await LoadEntitiesAsync();
            // The flag is set only after the reload has finished, so a caller checking it knows
            // the entities are current.
            request.IsEntitiesReloaded = true;
        }

        private async void Search(string text)
        {
            // The text argument is not read here; the reload picks up the filter from
            // textForFiltering through CreateRequest.
            await LoadEntitiesAsync();
        }

        protected RepositoryEntityViewModel ViewModelFromEntity(SecretRepositoryEntity entity)
        {
            if (entity is Secret secret)
            {
                return mapper.Map<SecretViewModel>(secret);
            }

            if (entity is SecretFolder folder)
            {
                return mapper.Map<FolderViewModel>(folder);
            }

            // Any other entity type, and a null entity, reaches this throw.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Offset equals the number of items already loaded, so each request fetches the next page:
        /// with 40 items loaded, Offset is 40. Subfolders are searched only inside a folder with
        /// non-empty filter text, and the root level returns secrets only.
        /// </summary>
        protected virtual GetEntitiesRequest CreateRequest() =>
            new GetEntitiesRequest
            {
                Folder = Folder?.SecretFolder,
                FilterText = textForFiltering,
                IncludeSubfolders = Folder != null && !string.IsNullOrEmpty(textForFiltering),
                ReturnSecretsOnly = Folder == null,
                SortColumn = sortColumn,
                SortDirection = sortDirection,
                Offset = content.Count,
                PageSize = PageSize,
            };

        private bool CanImportSecrets()
        {
            // Inside the current folder, importing needs the add permission; elsewhere it needs
            // the import permission.
            return InCurrentFolder ? CanAdd : CanImport;
        }


        private void PublishFolderRenamed()
        {
            // At the root level the folder id is published as null.
            messenger.Publish(new ExplorerFolderRenamedMessage(this, Repository.Id, Folder?.Id));
        }

        private bool CanExecuteOnSelection()
        {
            // A secret that is not a Secret Server secret is always usable; a Secret Server secret
            // is usable only when it has no access error.
            if (selectedItem is SecretViewModel)
            {
                if (selectedItem is SecretServerSecretViewModel secretViewModel)
                {
                    return secretViewModel.AccessSecretError == AccessSecretError.None;
                }

                return true;
            }

            // Folders and other items pass whenever there is a single or multiple selection.
            return selectedItem != null || !selectedItems.IsNullOrEmpty();
        }

        private async Task<List<Secret>> ProcessResult(Func<Secret, bool> filter)
        {
            List<Secret> result = null;
            // Returns null unless the current Result holds a successful response; on success only
            // secrets passing the filter are returned.
            if (Result.Result != null && Result.Result.Status == RequestStatus.Success)
            {
                EntityResponse response = (EntityResponse)Result.Result;
                result = response.Secrets.FindAll(c => filter(c)).ToList();
            }

            return result;
        }

        private bool CanUnlockSecret()
        {
            bool result = false;
            if (this.selectedItem != null && this.selectedItem is SecretServerSecretViewModel secretViewModel)
            {
                // These errors can be resolved by unlocking, through a ticket, comment,
                // double-lock password or checkout; ApprovalPending is handled by
                // CanCancelSecretAccessRequest instead.
                result = secretViewModel.AccessSecretError == AccessSecretError.TicketRequired
                    || secretViewModel.AccessSecretError == AccessSecretError.DoubleLockPasswordRequired
                    || secretViewModel.AccessSecretError == AccessSecretError.TicketAndCommentRequired
                    || secretViewModel.AccessSecretError == AccessSecretError.CommentRequired
                    || secretViewModel.AccessSecretError == AccessSecretError.CheckoutRequired;
            }

            return result;
        }

        private bool CanCancelSecretAccessRequest()
        {
            bool result = false;
            if (this.selectedItem != null && this.selectedItem is SecretServerSecretViewModel secretViewModel)
            {
                result = secretViewModel.AccessSecretError == AccessSecretError.ApprovalPending;
            }

            return result;
        }

        private bool CanCheckin()
        {
            bool result = false;
            if (this.selectedItem != null && this.selectedItem is SecretServerSecretViewModel secretViewModel)
            {
                result = secretViewModel.IsCheckInEnabled;
            }

            return result;
        }

        private async void Checkin()
        {
            if (selectedItem is SecretServerSecretViewModel item)
            {
                await secretManager.CheckinSecret((Common.Models.SecretServerSecret)item.Entity);
            }

            // The list is reloaded even when the selection is not a Secret Server secret.
            await LoadEntitiesAsync();
        }
    }
}
