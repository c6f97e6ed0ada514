using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// State and selection rules the explorer's pieces read and no piece declares, written from
    /// their callers.
    /// </summary>
    public abstract partial class ExplorerViewModelBase
    {
        private MvxObservableCollection<RepositoryEntityViewModel> folderParents;
        private ToolbarCommandsVisibility commandsVisibility;
        private int itemsCount;
        private int selectedItemsCount;
        private List<string> exceptedItemsChecked;

        /// <summary>The platform checks read IsMacApp through the application settings.</summary>
        private IAppSettings PlatformUtilsWpf => appSettings;

        // the pieces' own names for the explorer's fields
        private Managers.ISessionManager _sessionManager => sessionManager;
        private Managers.ISecretGroupManager _sshGroupManager => secretGroupManager;
        protected MvvmCross.Logging.IMvxLog LogService => log;
        protected MvvmCross.Logging.IMvxLog _logger => log;

        /// <summary>Key of the item to select when the content is loaded again.</summary>
        protected string InitialSelectedItemUniqueKey { get; set; }

        private bool HasSelection => SelectedItemsCount > 0 || selectedItem != null;

        private bool HasMultipleSelection => SelectedItemsCount > 1;

        private bool HasOnlySecretSelected => selectedItems != null && selectedItems.Count > 0
            ? selectedItems.All(i => !i.IsFolder)
            : selectedItem != null && !selectedItem.IsFolder;

        /// <summary>Items ticked in the grid (multi-selection).</summary>
        private bool AreCheckedItems => content != null && content.Any(i => i.IsMultiSelected);

        private bool CanConnect => selectedItem != null && !selectedItem.IsFolder;

        private bool CanExport => CanLocalModify;

        private ExplorerContentType SelectedFolderOrAll => contentType;

        private SecretServerSecretViewModel SelectedServerSecret => selectedItem as SecretServerSecretViewModel;

        private bool IsSecretRequestable => SelectedServerSecret != null;

        private bool IsCheckedOut => SelectedServerSecret?.SecretData?.IsCheckedOutByMe == true;

        private bool IsCheckInOn => SelectedServerSecret?.IsCheckInEnabled == true;

        /// <summary>Set while a check-in runs.</summary>
        private bool IsCheckInPending { get; set; }

        /// <summary>A secret launched without being stored in a repository.</summary>
        private bool IsAdHocSecret => selectedItem?.Entity != null && selectedItem.Entity.SecretRepositoryId == null;

        // menu flags of the secret server secret's check-out, check-in and access request
        public bool CheckOutMenuItemEnabled => IsSecretRequestable && !IsCheckedOut;
        public bool CancelRequestMenuItemEnabled => IsSecretRequestable && IsCheckedOut;
        public bool CheckInMenuItemEnabled => IsCheckInOn && IsCheckedOut && !IsCheckInPending;
        public bool CheckOutMenuItemAsDefault => CheckOutMenuItemEnabled;
        public bool CancelRequestMenuItemAsDefault => CancelRequestMenuItemEnabled && !CheckInMenuItemEnabled;

        /// <summary>Unlocks the selected secret server secret with its access data and shows the new state.</summary>
        private async void UnlockSecretAction()
        {
            var item = SelectedServerSecret;
            if (item?.Entity is Common.Models.SecretServerSecret secret)
            {
                item.SecretData = await secretManager.UnlockSecret(secret, item.SecretData);
                UpdateCommands();
            }
        }

        // names the pieces use for the explorer's own members
        private Managers.ISessionManager mainSecretViewModel => sessionManager;

        private RepositoryEntityViewModel ToEditedEntityViewModel(Common.Models.SecretRepositoryEntity entity) => ViewModelFromEntity(entity);

        private void RemoveViewItem(RepositoryEntityViewModel item) => RemoveFromContent(item);

        /// <summary>Makes the item the explorer's selected item.</summary>
        private Task SelectItemInternal(RepositoryEntityViewModel item)
        {
            SelectedItem = item;
            return Task.CompletedTask;
        }

        /// <summary>Opens a session for the secret of the given item.</summary>
        private Task Connect(RepositoryEntityViewModel item) => sessionManager.CreateSession((Common.Models.Secret)item.Entity);

        /// <summary>Loads the content again (with the current filter and sorting).</summary>
        private Task LoadEntitiesAsync() => UpdateContent(true);

        /// <summary>The tree's selected items, as the delete and connect pieces read them.</summary>
        private ExplorerViewModelBase TreeItems => this;

        /// <summary>The selected entities (and their view models) of the grid or the tree.</summary>
        private Task<System.Tuple<List<Common.Models.SecretRepositoryEntity>, List<RepositoryEntityViewModel>>> GetItemsStructure() => GetItemsForBulkCommand();

        /// <summary>The secrets of the selection, the contents of selected folders included, that match the filter.</summary>
        private Task<List<Common.Models.Secret>> FetchChildSecrets(System.Func<Common.Models.Secret, bool> predicate) => GetTreeViewItemsInSelectedFolder(predicate);

        /// <summary>The data of the last secret unlocked for its attachments to be downloaded.</summary>
        private SecretServer.Models.SecretData DownloadTransfer { get; set; }

        /// <summary>The grid items ticked (multi-selected), as the bulk commands take them.</summary>
        private Task<List<RepositoryEntityViewModel>> GetListOfSelectedGridItems() => Task.FromResult(content.Where(i => i.IsMultiSelected).ToList());

        /// <summary>Reads the access state (ACL) of a secret server secret and copies it onto its view model.</summary>
        private async Task UpdatePermissionForAccess(SecretServerSecretViewModel item)
        {
            item.SecretData = await secretManager.AccessSecret(item.Entity as Common.Models.SecretServerSecret);
            mapper.Map(item.SecretData, item);
        }

        /// <summary>The secrets of the current selection as a request result (ProcessResult reads it).</summary>
        private Task<Interactions.EntityResponse> Result => GetSelectionResponse();

        private async Task<Interactions.EntityResponse> GetSelectionResponse()
        {
            var items = await GetItemsForBulkCommand();
            return new Interactions.EntityResponse { Status = RequestStatus.Success, Secrets = items.Item1.OfType<Common.Models.Secret>().ToList() };
        }

        /// <summary>Opens an SSH group holding the secrets of the folder, named after it; gives the folder's id and name.</summary>
        private async Task<(string id, string name)> CreateSshGroup(FolderViewModel folder)
        {
            var secrets = await ContentManager.GetSecretsInFolder(folder.SecretFolder);
            await secretGroupManager.OpenSshGroup(secrets, folder.SecretFolder.Name);
            return (folder.Id, folder.SecretFolder.Name);
        }
    }
}
