/*
 * Builds offset-based page requests for the explorer grid and loads each page through
 * Repository.Adapter. Each loaded entity is turned into a view model, and the total count is
 * passed to the loading-more placeholder logic. UpdateSecrets stores the connection type that
 * CreateRequest reads, then reloads content inside an app wait state. Because the offset is the
 * number of items already in content, each fetch continues after the rows already shown. The file
 * also resets explorer state, sets or clears the shared edit commands, removes messenger
 * subscriptions on Close, and holds the command can-execute checks.
 */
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
        /// With 60 items already in content, the request asks for 30 items starting at offset 60.
        /// Subfolders are searched only when a folder is selected and the filter text is non-empty.
        /// With no folder selected, only secrets are requested.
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
                ConnectionType = _currentSecretRepositoryEntityConnectionType
            };
        }

        /// <summary>
        /// The connection type is stored before the reload because CreateRequest reads that field
        /// when it builds the request.
        /// </summary>
        public async Task UpdateSecrets(SecretRepositoryEntityConnectionType connectionType)
        {            
            NeedToSelectLoadingItems = false;
            _currentSecretRepositoryEntityConnectionType = connectionType;

            // isLoading stays true for the whole wait state and reload, and is cleared even if
            // UpdateContent throws.
            isLoading = true;

            try
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    // The using block disposes the wait state once UpdateContent completes or
                    // throws.
                    await UpdateContent(true);
                }
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Awaits the secret report before requesting the page. It then maps each entity through
        /// ViewModelFromEntity and pairs the list with the total count reported by the adapter.
        /// </summary>
        async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetEntitiesFromServer()
        {            
            await LoadSecretReport();
           
            var request = CreateRequest();

                       
            var result = await Repository.Adapter.GetEntities(request);            
           
            return new Tuple<List<RepositoryEntityViewModel>, int>(result.Entities.Select(e => ViewModelFromEntity(e)).ToList(), result.TotalCount);
        }

        /// <summary>
        /// Uses the same request and mapping as GetEntitiesFromServer, but LoadSecretReport is
        /// started without being awaited, so the page request does not wait for the report.
        /// </summary>
        async Task<Tuple<List<RepositoryEntityViewModel>, int>> GetEntitiesFromConnectionManager()
        {            
            LoadSecretReport();

            var request = CreateRequest();


            var result = await Repository.Adapter.GetEntities(request);

            return new Tuple<List<RepositoryEntityViewModel>, int>(result.Entities.Select(e => ViewModelFromEntity(e)).ToList(), result.TotalCount);
        }    
                
        /// <summary>
        /// The source is chosen by _canRemoteModify. Both branches pass the total count to
        /// AddItemsLoadingMoreItemViewModel before the list is returned.
        /// </summary>
        async Task<List<RepositoryEntityViewModel>> GetEntities()
        {               
            try
            {                                
                Tuple<List<RepositoryEntityViewModel>, int> tuple; 

                if (_canRemoteModify)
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
                // Any failure is logged and shown to the user as an alert, and null is returned
                // instead of rethrowing, so callers receive a null list on error.
                LogService.Error($"{ex}");

                await UserInteraction.AlertAsync(Language.UserMessageGettingSecretNameListFailed, Language.UserMessageGettingSecretNameListFailedTitle);

                return null;
            }
        }

        /// <summary>
        /// Returns the explorer to its starting state: sorted by name ascending, default connection
        /// type, no remembered folder selection, and empty folder parents, content and filter.
        /// </summary>
        void ResetExplorer()
        { 
            ItemsCount = 0;
            sortColumn = RepositoryEntitySortColumn.Name.ToString();
            NeedToSelectLoadingItems = false;
            sortDirection = ListSortDirection.Ascending;
            _currentSecretRepositoryEntityConnectionType = default(SecretRepositoryEntityConnectionType);
            _lastFolderSelectedMessage = null;
            FolderParents = new MvxObservableCollection<RepositoryEntityViewModel>();
            Content.Clear();
            textForFiltering = "";
            // textForFiltering is assigned through its field, so the change notification for Text
            // is raised here by hand.
            RaisePropertyChanged(nameof(Text));
            // Asks the grid to reset its sort and selection so they match the sort fields restored
            // above.
            ResetGridSortAndSelectionSettingsInteraction.Raise(new ResetGridSortAndSelectionSettingsRequest());
        }

        /// <summary>
        /// When disabled, the five edit commands are cleared from the shared command set, while
        /// CreateSecretCommand stays assigned in both states.
        /// </summary>
        void UpdateCommands(bool isEnabled)
        {
            if (isEnabled)
            {
                _sharedCommands.CreateFolderCommand = CreateFolderCommand;
                _sharedCommands.DeleteSelectedItemCommand = DeleteSelectedItemCommand;
                _sharedCommands.CutCommand = CutCommand;
                _sharedCommands.CopyCommand = CopyCommand;
                _sharedCommands.PasteCommand = PasteCommand;
                _sharedCommands.CreateSecretCommand = CreateSecretCommand;
            }
            else
            {
                _sharedCommands.CreateFolderCommand = null;
                _sharedCommands.DeleteSelectedItemCommand = null;
                _sharedCommands.CutCommand = null;
                _sharedCommands.CopyCommand = null;
                _sharedCommands.PasteCommand = null;
                _sharedCommands.CreateSecretCommand = CreateSecretCommand;
            }
        }

        /// <summary>
        /// Removes all seven messenger subscriptions held by this view model. Any new subscription
        /// needs a matching Unsubscribe line here for its handler to be detached.
        /// </summary>
        public override void Close()
        {
            messenger.Unsubscribe<RepositoryLockedMessage>(_repo_locked_subscriber);
            messenger.Unsubscribe<RepositoryUnlockedMessage>(_repo_unlocked_subscriber);
            messenger.Unsubscribe<ClearLocalCredentialsMessage>(_clear_local_credentials_subscriber);
            messenger.Unsubscribe<CopyPasteCommandChangedMessage>(_copy_paste_command_changed_subscriber);
            messenger.Unsubscribe<RepositoryFolderSelectedMessage>(_repository_tree_selected_item_changed_subscriber);
            messenger.Unsubscribe<RepositoryUnlockingStartedMessage>(_repo_unlock_started_subscriber);
            messenger.Unsubscribe<RepositoryUnlockingCanceledMessage>(_repo_unlock_canceled_subscriber);
        }

        void OnCopyPasteCommandChanged(CopyPasteCommandChangedMessage message) => UpdateCommands();

        /// <summary>
        /// Finds the grid row by secret id. A null secret, or one not in the loaded content, is
        /// ignored. IsGridActionCombinationAdd is cleared before DeleteCommand runs.
        /// </summary>
        async Task DeleteSelectedSecret(Secret secret)
        {
            if (secret != null)
            {
                var viewModel = Content.FirstOrDefault(v => v.Id == secret.Id);

                if (viewModel != null)
                {
                    GridActionHandler.IsGridActionCombinationAdd = false;
                    await DeleteCommand(viewModel);
                }
            }
        }

        /// <summary>
        /// Creating folders, deleting and cutting are all gated on remote modify rights.
        /// </summary>
        bool CreateFolderCommandCanExecute() => _canRemoteModify;
        bool DeleteSelectedItemCommandCanExecute() => _canRemoteModify;

        /// <summary>
        /// Copies the selected entity as a one-item list, then shows an alert naming it. With no
        /// selection, nothing happens.
        /// </summary>
        async void CopySecretPath(object obj)
        { 
            if (selectedItem != null)
            {
                await copyPasteManager.Copy(new List<SecretRepositoryEntity> { selectedItem.Entity });

                await UserInteraction.AlertAsync(Language.CopyAsShortcut(selectedItem.Entity.Name), Language.Information);
            }
        }

        bool CutCommandCanExecute() => _canRemoteModify;
        bool CreateSecretCommandCanExecute() => _repository != null;

        /// <summary>
        /// When a repository is already open, the command is always enabled. Otherwise it is
        /// enabled only when the selected item is a RepositoryViewModel that is locked.
        /// </summary>
        bool UnlockRepositoryCanExecute()
        {
            if (_repository == null)
            {
                var repositoryViewModel = selectedItem as RepositoryViewModel;
                return repositoryViewModel != null && repositoryViewModel.IsLocked;
            }

            return true;
        }

        bool CopySecretPathCanExecute()
        {
            // Enabled only when the selection is a secret and IgnoreSelection is true.
            return selectedItem is SecretViewModel && IgnoreSelection;
        }

        RepositoryEntityViewModel EntityToViewModel(SecretRepositoryEntity entity) => ViewModelFromEntity(entity);
        /// <summary>
        /// Matches entities whose parent folder id equals the current folder's id. With no folder
        /// selected, the id compared against is null.
        /// </summary>
        bool IsInCurrentFolder(SecretRepositoryEntity entity) => entity.ParentFolderId == Folder?.Id;
    }
}
