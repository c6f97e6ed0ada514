using System;
using System.ComponentModel;
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Core.Messages;
using System.Collections.Generic;
using Zendedex.ConnectionManager.SecretServer.Messages;
using System.Linq;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Interactions;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {       
        /// <summary>
        /// Builds the paging request for the next page: Offset is the number of items already held,
        /// so after two pages of 30 the next request starts at 60.
        /// </summary>
        protected override GetEntitiesRequest CreateRequest()
        {
            return new GetEntitiesRequest
            {
                Offset = content.Count,
                PageSize = 30,
                Folder = Folder?.SecretFolder,
                FilterText = textForFiltering,
                IncludeSubfolders = !(Folder == null) && !string.IsNullOrEmpty(textForFiltering),
                ReturnSecretsOnly = Folder == null,
                SortColumn = sortColumn,
                SortDirection = sortDirection,
                ConnectionType = c323af117c6e205efabad998dcd8f3392
            };
        }

        /// <summary>
        /// Reloads the list for the given connection type; the type is stored before loading
        /// because CreateRequest reads it.
        /// </summary>
        public async Task UpdateSecrets(SecretRepositoryEntityConnectionType connectionType)
        {            
            NeedToSelectLoadingItems = false;
            c323af117c6e205efabad998dcd8f3392 = connectionType;

            // isLoading stays true for the whole wait state and reload, and is cleared even if
            // UpdateContent throws.
            isLoading = true;

            try
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await UpdateContent(true);
                }
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Server path: awaits the secret report before requesting, and asks the server to include
        /// links.
        /// </summary>
        async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetEntitiesFromServer()
        {            
            await LoadSecretReport();
           
            var request = CreateRequest();

                       
            var result = await Repository.Adapter.GetEntities(request);            
           
            // Item3 of the manager's result is passed on as the count that decides the
            // loading-more item; Item2 is not used.
            return new Tuple<List<RepositoryEntityViewModel>, int>(result.Entities.Select(e => ViewModelFromEntity(e)).ToList(), result.TotalCount);
        }

        /// <summary>
        /// Local path: the report load is started but not awaited, so the request runs alongside
        /// it, and links are not requested.
        /// </summary>
        async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetEntitiesFromConnectionManager()
        {            
            LoadSecretReport();

            var request = CreateRequest();


            var result = await Repository.Adapter.GetEntities(request);

            return new Tuple<List<RepositoryEntityViewModel>, int>(result.Entities.Select(e => ViewModelFromEntity(e)).ToList(), result.TotalCount);
        }    
                
        /// <summary>
        /// Chooses the server or the local source by the stored flag, then appends the loading-more
        /// item from the returned count.
        /// </summary>
        async Task<List<RepositoryEntityViewModel>> GetEntities()
        {               
            try
            {                                
                Tuple<List<RepositoryEntityViewModel>, int> tuple; 

                if (c30886df38f5ecd79402814481052d7b5)
                { 
                    tuple = await GetEntitiesFromServer();

                    AddItemsLoadingMoreItemViewModel(tuple.Item2);
                }
                else
                {                                        
                    tuple = await GetEntitiesFromConnectionManager();
                    
                    AddItemsLoadingMoreItemViewModel(tuple.Item2);
                }

                return tuple.Item1;
            }
            catch (Exception ex)
            {
                LogService.Error($"{ex}");

                await UserInteraction.AlertAsync(Language.UserMessageGettingSecretNameListFailed, Language.UserMessageGettingSecretNameListFailedTitle);

                // On failure the error is logged and the user alerted, and null is returned
                // instead of a list, so callers must handle null.
                return null;
            }
        }

        /// <summary>
        /// Returns the view to its starting state: name sort ascending, default connection type, no
        /// filter, empty content and a fresh parent-folder chain.
        /// </summary>
        void ResetExplorer()
        { 
            ItemsCount = 0;
            sortColumn = RepositoryEntitySortColumn.Name.ToString();
            NeedToSelectLoadingItems = false;
            sortDirection = ListSortDirection.Ascending;
            c323af117c6e205efabad998dcd8f3392 = default(SecretRepositoryEntityConnectionType);
            cbc79e057316d8de8f533154df689d65e = null;
            FolderParents = new MvxObservableCollection<RepositoryEntityViewModel>();
            Content.Clear();
            textForFiltering = "";
            // The title depends on the state just cleared, so it is refreshed after the reset.
            RaisePropertyChanged(nameof(Text));
            // Also tells the view to drop its own grid sort and selection, which the fields above
            // do not cover.
            ResetGridSortAndSelectionSettingsInteraction.Raise(new ResetGridSortAndSelectionSettingsRequest());
        }

        /// <summary>
        /// Hands commands to the menu holder when enabled and clears them when not;
        /// CreateSecretCommand is assigned in both branches, so it stays available either way.
        /// </summary>
        void UpdateCommands(bool isEnabled)
        {
            if (isEnabled)
            {
                c4461da4d6cf88a74e170fba10130a28f.CreateFolderCommand = CreateFolderCommand;
                c4461da4d6cf88a74e170fba10130a28f.DeleteSelectedItemCommand = DeleteSelectedItemCommand;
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
                c4461da4d6cf88a74e170fba10130a28f.CreateSecretCommand = CreateSecretCommand;
            }
        }

        /// <summary>
        /// Drops every messenger subscription taken by this view model so that closed instances
        /// receive no more messages.
        /// </summary>
        public override void Close()
        {
            messenger.Unsubscribe<RepositoryLockedMessage>(c57a51363f2e3f20a75910ad27aa02933);
            messenger.Unsubscribe<RepositoryUnlockedMessage>(c08432b8cfade0b3ad8f15dc33163a01b);
            messenger.Unsubscribe<ClearLocalCredentialsMessage>(c9e1ed32945be3297e5b942a5eb723662);
            messenger.Unsubscribe<CopyPasteCommandChangedMessage>(cc43f1a5a2c2e7d98849c7d4f376ef65d);
            messenger.Unsubscribe<RepositoryFolderSelectedMessage>(c5e7a1a81235fa0f4899980b413be200f);
            messenger.Unsubscribe<RepositoryUnlockingStartedMessage>(c870bc9a035345f86ac9905b319983cce);
            messenger.Unsubscribe<RepositoryUnlockingCanceledMessage>(ca9455bca2e1315afb7aba6c6fdcfdac6);
        }

        void OnCopyPasteCommandChanged(CopyPasteCommandChangedMessage message) => UpdateCommands();

        /// <summary>
        /// Deletes only an entry that is still in the loaded content, matched by Id; a null secret
        /// or one not in the list is ignored.
        /// </summary>
        async Task DeleteSelectedSecret(Secret secret)
        {
            if (secret != null)
            {
                var viewModel = Content.FirstOrDefault(v => v.Id == secret.Id);

                if (viewModel != null)
                {
                    // Marks the grid action as a removal before the delete runs.
                    GridActionHandler.IsGridActionCombinationAdd = false;
                    await DeleteCommand(viewModel);
                }
            }
        }

        bool CreateFolderCommandCanExecute() => c30886df38f5ecd79402814481052d7b5;
        bool DeleteSelectedItemCommandCanExecute() => c30886df38f5ecd79402814481052d7b5;

        /// <summary>
        /// Copies the entry's Name as its path, then shows its DisplayName in the confirmation
        /// alert.
        /// </summary>
        async void CopySecretPath(object obj)
        { 
            if (selectedItem != null)
            {
                await copyPasteManager.Copy(new List<SecretRepositoryEntity> { selectedItem.Entity });

                await UserInteraction.AlertAsync(Language.CopyAsShortcut(selectedItem.Entity.Name), Language.Information);
            }
        }

        bool CutCommandCanExecute() => c30886df38f5ecd79402814481052d7b5;
        bool CreateSecretCommandCanExecute() => c6083c6782a5f63332cfb1c1a764257d9 != null;

        /// <summary>
        /// With the field null, unlocking is allowed only for a selected repository that is locked;
        /// otherwise it is always allowed.
        /// </summary>
        bool UnlockRepositoryCanExecute()
        {
            if (c6fb1c0c3b38f27f809c1fd2f3cf2b0f8 == null)
            {
                var repositoryViewModel = selectedItem as RepositoryViewModel;
                return repositoryViewModel != null && repositoryViewModel.IsLocked;
            }

            return true;
        }

        bool CopySecretPathCanExecute()
        {
            return selectedItem is SecretViewModel && IgnoreSelection;
        }

        RepositoryEntityViewModel EntityToViewModel(SecretRepositoryEntity entity) => ViewModelFromEntity(entity);
        /// <summary>
        /// With no folder open, Folder?.Id is null, so this matches only entities whose
        /// ParentFolderId is null.
        /// </summary>
        bool IsInCurrentFolder(SecretRepositoryEntity entity) => entity.ParentFolderId == Folder?.Id;
    }
}
