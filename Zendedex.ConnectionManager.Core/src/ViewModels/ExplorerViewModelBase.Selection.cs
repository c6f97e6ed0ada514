/*
 * Tracks the explorer's selection and works out which actions and toolbar commands apply to it. A
 * selection arrives either as a single item, which sets IgnoreSelection so the single-item rules
 * win, or as a list, which clears that flag. Both routes end in UpdatePossibilities, which
 * recomputes the Can* flags, the menu availability and CommandsVisibility. A select-all mode also
 * covers items still being paged in: NeedToSelectLoadingItems turns it on, ExceptedItems keeps the
 * keys of loaded items the user dropped, AddEntities extends the selection as pages arrive, and
 * the mode ends once the loaded count reaches ItemsCount. SelectedItemsCount and SelectionState
 * are recomputed from these fields whenever the list or the total count changes.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        ///
        ///     Gets or sets the copy command.
        /// 
        ///     The copy command.
        public IMvxCommand CopyCommand { get; protected set; }

        ///
        ///     Gets or sets the cut command.
        /// 
        ///     The cut command.
        public IMvxCommand CutCommand { get; protected set; }

        ///
        ///     Gets or sets the paste command.
        /// 
        ///     The paste command.
        public IMvxCommand PasteCommand { get; protected set; }

        /// <summary>
        /// Gets the ContentManager.
        /// </summary>
        protected IRepositoryContentManager ContentManager => Repository?.ContentManager;

        public bool InCurrentFolder { get; set; }

        /// <summary>
        ///     Gets or sets the display models.
        /// </summary>
        public MvxObservableCollection<RepositoryEntityViewModel> FolderParents
        {
            get => folderParents;
            set
            {
                folderParents = value;
                this.RaisePropertyChanged(() => FolderParents);
            }
        }

        /// <summary>
        ///     Gets or sets the display models.
        /// </summary>
        public MvxObservableCollection<RepositoryEntityViewModel> Content
        {
            get => content;
            set
            {
                content = value;
                this.RaisePropertyChanged(() => Content);
            }
        }

        /// <summary>
        ///     Gets or sets the content type.
        /// </summary>
        public ExplorerContentType ContentType
        {
            get => contentType;
            set
            {
                contentType = value;
                this.RaisePropertyChanged(() => ContentType);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether table event firing should be ignored.
        /// </summary>
        public bool IgnoreSelection
        {
            get => ignoreSelection;
            set
            {
                ignoreSelection = value;
                UpdatePossibilities();
            }
        }

        /// <summary>
        ///     Gets or sets the selected item.
        /// </summary>
        /// <value>
        ///     The selected item.
        /// </value>
        public RepositoryEntityViewModel SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                // Marks the last change as a single-item selection, so UpdatePossibilities treats
                // SelectedItem as the selection even while SelectedItems still holds entries; the
                // property change is raised only after the possibilities are recomputed.
                IgnoreSelection = true;
                this.RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        ///     Gets or sets the selected items.
        /// </summary>
        public List<RepositoryEntityViewModel> SelectedItems
        {
            get => selectedItems;
            set
            {
                // ExceptedItems is reset first, so it is non-null only when the select-all branch
                // below recomputes it.
                ExceptedItems = null;
                selectedItems = value;
                // Clearing IgnoreSelection switches UpdatePossibilities to the list rules; it runs
                // here, before the IsSelected flags and SelectedItemsCount below are updated.
                IgnoreSelection = false;
                if (needToSelectLoadingItems)
                {
                    // Keys are taken from the content loaded so far, so only loaded items can end
                    // up in ExceptedItems, while unloaded pages stay selected implicitly.
                    var contentKeys = content.Select(x => x.UniqueKey).ToList();
                    // A null list while select-all is on ends the mode, and the count then falls
                    // to zero below.
                    if (selectedItems == null)
                        needToSelectLoadingItems = false;
                    else
                    {
                        var itemsToSelect = selectedItems.Select(x => x.UniqueKey).ToList();
                        // In select-all mode, ExceptedItems ends up holding the keys of loaded
                        // items that are not in the new selection. The count below subtracts them from
                        // ItemsCount, and AddEntities skips them when it auto-selects later pages.
                        ExceptedItems = contentKeys.FindAll(x => !itemsToSelect.Contains(x)).ToList();
                        // IsSelected flags on the view models are set only outside the Mac app.
                        if (!PlatformUtilsWpf.IsMacApp)
                            selectedItems?.ForEach(x => x.IsSelected = true);
                    }
                }
                else if (!PlatformUtilsWpf.IsMacApp && selectedItems == null)
                    content.ToList().ForEach(x => x.IsSelected = false);
                // Once every item is loaded the selection list is complete, so select-all mode and
                // its exceptions are dropped and the count comes from the list itself.
                if (ItemsCount == content.Count)
                {
                    needToSelectLoadingItems = false;
                    ExceptedItems = null;
                }
                // Example: 120 items in total, 40 loaded, select-all on and 2 loaded items
                // deselected gives 118; without select-all a 3-item list gives 3 and null gives 0.
                SelectedItemsCount = needToSelectLoadingItems ? ItemsCount - (ExceptedItems != null ? ExceptedItems.Count : 0) : selectedItems != null ? selectedItems.Count : 0;
                this.RaisePropertyChanged(() => SelectedItems);
            }
        }

        /// <summary>
        /// Recomputes every capability flag from the current selection and then refreshes the
        /// commands. singleSelection holds when SelectedItem is set and either it was set last or
        /// the list is null or empty. Local checks compare RepositoryId with the local
        /// export/import repository id, so editing and copying apply to local entries, while secret
        /// editing applies only to non-local secrets.
        /// </summary>
        protected void UpdatePossibilities()
        {
            var entityType = SelectedItems?.FirstOrDefault()?.Entity?.GetType();
            var localId = ExportImportLocalStorage.LocalRepositoryId;

            CanCreate = CanAdd && SelectedItems == null && SelectedItem == null;
            var singleSelection = SelectedItem != null && (IgnoreSelection || SelectedItems.IsNullOrEmpty());
            CanCreateSecret = CanRemoteModify && (SelectedItems == null && SelectedItem == null || singleSelection && SelectedItem is FolderViewModel);
            CanEditSecret = singleSelection &&
                            SelectedItem.RepositoryId != localId && SelectedItem is SecretViewModel;
            CanEdit = singleSelection
                ? SelectedItem.RepositoryId == localId
                : CanAdd && SelectedItems != null && SelectedItems.All(vm => vm.RepositoryId == localId);
            CanCopy = CanAdd && (singleSelection
               ? SelectedItem.RepositoryId == localId
               : SelectedItems != null && SelectedItems.All(vm => vm.RepositoryId == localId));
            // For a multi-selection in select-all mode, favorite and unfavorite are both offered
            // without inspecting the loaded items; otherwise one loaded item in the needed state
            // is enough.
            CanFavorite = singleSelection
                ? !SelectedItem.IsFavorite && !(SelectedItem is RepositoryViewModel)
                : CanAdd == CanLocalModify && SelectedItems != null && (needToSelectLoadingItems || SelectedItems.Any(x => x.IsFavorite==false));
            CanUnfavorite = singleSelection
                ? SelectedItem.IsFavorite
                : CanAdd == CanLocalModify && SelectedItems != null && (needToSelectLoadingItems || SelectedItems.Any(x => x.IsFavorite==true));
            CanOpen = singleSelection ? (SelectedItem is SecretViewModel || SelectedItem is FolderViewModel) : SelectedItems != null && SelectedItems.Any(x => x is SecretViewModel);
            // By operator precedence this reads as: a single folder under CanLocalModify allows
            // import, and in any other case import follows CanCreate.
            CanImport = CanLocalModify && singleSelection && SelectedItem is FolderViewModel ? true : CanCreate;
            CanCreateSshGroup = singleSelection
                ? (!(SelectedItem is SecretViewModel secret) || secret.Type != SecretType.Rdp) && !(SelectedItem is RepositoryViewModel)
                : SelectedItems != null && !SelectedItems.Any(x => x is RepositoryViewModel);

            // With local modify rights the menu shows unless there is neither an add right nor a
            // single item, and any list selection also enables it; without those rights it depends
            // on open, create-secret or the unlock command being runnable.
            HasMenu = CanLocalModify ? !(!CanAdd && SelectedItem == null) || SelectedItems != null :
                CanOpen || CanCreateSecret || UnlockRepositoryCommand.CanExecute();
            // Toolbar flags are combined only for a multi or empty selection; a single selection
            // shows none of them.
            CommandsVisibility = singleSelection
                ? ToolbarCommandsVisibility.None
                : (CanOpen ? ToolbarCommandsVisibility.OpenCommands : ToolbarCommandsVisibility.None)
                  | (CanCreateSshGroup ? ToolbarCommandsVisibility.CreateSshGroupCommand : ToolbarCommandsVisibility.None)
                  | (CanEdit ? ToolbarCommandsVisibility.EditCommand : ToolbarCommandsVisibility.None)
                  | (CanCopy ? ToolbarCommandsVisibility.CopyCutPasteCommands : ToolbarCommandsVisibility.None);

            // UpdateCommands runs last so it sees the flags just computed.
            UpdateCommands();
        }

        /// <summary>
        ///     Selection state.
        /// </summary>        
        public SelectionState SelectionState
        {
            get => selectionState;
            set
            {
                selectionState = value;
                this.RaisePropertyChanged(() => SelectionState);
            }
        }

        /// <summary>
        ///     Commands visibility state.
        /// </summary>        
        public ToolbarCommandsVisibility CommandsVisibility
        {
            get => commandsVisibility;
            set
            {
                commandsVisibility = value;
                this.RaisePropertyChanged(() => CommandsVisibility);
            }
        }

        /// <summary>
        ///     If required to select all loaded items.
        /// </summary>        
        public bool NeedToSelectLoadingItems
        {
            get => needToSelectLoadingItems;
            set
            {
                needToSelectLoadingItems = value;
                // The count is set before SelectedItems, whose setter then recomputes it and may
                // end select-all mode at once if all items are already loaded; when turning on,
                // the whole loaded content becomes the selection with no exceptions.
                SelectedItemsCount = needToSelectLoadingItems ? ItemsCount : 0;
                SelectedItems = needToSelectLoadingItems ? content.ToList() : null;
            }
        }

        /// <summary>
        ///     Items count state.
        /// </summary>        
        public int ItemsCount
        {
            get => itemsCount;
            set
            {
                itemsCount = value;
                this.RaisePropertyChanged(() => ItemsCount);
                // Same formula as in the SelectedItems setter, applied whenever the total changes,
                // so a selected-all count follows the new total minus the excepted keys.
                SelectedItemsCount = !needToSelectLoadingItems ? selectedItems != null ? selectedItems.Count : 0 : ItemsCount - (ExceptedItems != null ? ExceptedItems.Count : 0);
            }
        }

        /// <summary>
        ///     Selected items count state.
        /// </summary>        
        public int SelectedItemsCount
        {
            get => selectedItemsCount;
            set
            {
                selectedItemsCount = value;
                this.RaisePropertyChanged(() => SelectedItemsCount);
                // Example with ItemsCount 50: a count of 0 gives NoSelection, 50 gives
                // FullSelection and 47 gives PartialSelection.
                SelectionState = selectedItemsCount <= 0
                    ? SelectionState.NoSelection
                    : selectedItemsCount == ItemsCount
                        ? SelectionState.FullSelection
                        : SelectionState.PartialSelection;
            }
        }

        /// <summary>
        ///     ExceptedItems state.
        /// </summary>        
        public List<string> ExceptedItems
        {
            get => exceptedItemsChecked;
            // Plain field access with no change notification; the count formulas and AddEntities
            // read it.
            set => exceptedItemsChecked = value;
        }

        public SecretViewModel SelectedSecret
        {
            get => selectedSecret;
            set
            {
                selectedSecret = value;
                this.RaisePropertyChanged(() => SelectedSecret);
            }
        }

        public FolderViewModel SelectedFolder
        {
            get => selectedFolder;
            set
            {
                selectedFolder = value;
                this.RaisePropertyChanged(() => SelectedFolder);
            }
        }

        public string TextForFiltering
        {
            get => textForFiltering;
            set
            {
                // The filter command runs only when the text actually changes, so setting the same
                // text again does not filter again.
                if (!textForFiltering.Equals(value))
                {
                    textForFiltering = value;
                    this.RaisePropertyChanged(() => TextForFiltering);
                    FilterChangedCommand.Execute(textForFiltering);
                }
            }
        }

        /// <summary>
        /// Rebuilds the content from a full new list while keeping the selection by UniqueKey:
        /// previously selected keys are matched against the new entities, and SelectedItem becomes
        /// the entity whose key equals InitialSelectedItemUniqueKey, or null. Both selection
        /// setters run before Content.ReplaceWith, so any select-all bookkeeping they do is
        /// computed against the previous content.
        /// </summary>
        public void SetEntities(IEnumerable<RepositoryEntityViewModel> entitites)
        {
            // The input is materialised once because it is enumerated several times below.
            var location = entitites.ToList();
            var itemsToSelect = selectedItems?.Select(x => x.UniqueKey).ToList();
            SelectedItems = itemsToSelect != null ? location.Where(x => itemsToSelect.Contains(x.UniqueKey)).ToList() : null;
            SelectedItem = location.Where(x => x.UniqueKey == InitialSelectedItemUniqueKey).FirstOrDefault();
            Content.ReplaceWith(location);
        }

        /// <summary>
        /// Appends a page of loaded entities. In select-all mode they go straight into the
        /// selectedItems list, skipping keys in ExceptedItems, without passing through the
        /// SelectedItems setter, so no change is raised for the list and SelectedItemsCount is not
        /// recomputed here.
        /// </summary>
        protected void AddEntities(IEnumerable<RepositoryEntityViewModel> entitites)
        {
            if (needToSelectLoadingItems) // If it is required to select all loaded items.
            {
                selectedItems.AddRange(ExceptedItems.Count == 0 ? entitites : entitites.ToList().FindAll(x => !ExceptedItems.Contains(x.UniqueKey)));
                if (!PlatformUtilsWpf.IsMacApp)
                    entitites.ToList().ForEach(x => x.IsSelected = true);
            }
            // On Mac the batch goes through the content field's AddRange; elsewhere each entity is
            // added through the Content property one at a time.
            if (PlatformUtilsWpf.IsMacApp)
                content.AddRange(entitites);
            else
            {
                foreach (var entitity in entitites)
                    Content.Add(entitity);
            }
            // Once the last page is in, select-all mode ends, since the list now names every
            // selected item explicitly.
            if (ItemsCount == content.Count)
            {
                needToSelectLoadingItems = false;
                ExceptedItems = null;
            }
        }
    }
}
