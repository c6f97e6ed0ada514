using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// The tree's commands are created (RepositoriesViewModel.Constructor) from handler names no piece
    /// declares; each is joined here to the body that stands under another name, and the flags the
    /// commands read are declared.
    /// </summary>
    public sealed partial class RepositoriesViewModel
    {
        private bool _canAdd;
        private bool _canCopy;
        private bool _canPaste;
        private bool _canModify;
        private bool _canFavorite;
        private bool _canUnfavorite;
        private bool _canCreateSecret;

        private void ViewLoaded(object view) => ViewAppearing();

        private void NodeSelected(object node) => OnNodeSelected(node);

        private void ReloadSelectedNode() => ReloadSelectedItem();

        /// <summary>The tree getting the focus makes its selection the one the commands act on again.</summary>
        private void FocusChangedAsync(bool focused)
        {
            if (focused)
                UpdatePossibilities();
        }

        private void CreateFolderAsync() => CreateFolder();

        private void DeleteFolderAsync() => DeleteFolder();

        private void EditFolderAsync() => EditSelectedFolder();

        private async void CreateRdpSecretAsync() => await CreateSecret(new RdpSecret());

        private async void CreateSshSecretAsync() => await CreateSecret(new SshSecret());

        private void UnlockRepositoryAsync() => UnlockSelectedRepository();

        private void ExportSelectedAsync() => ExportSelectedItem();

        private void Copy() => HandleCopy();

        private void Cut() => HandleCut();

        private async void Paste() => await HandleItemPasted();

        private void AddFavorite() => Favorites();

        private async void ImportFromJsonAsync() => await ImportAsync(ImportFileType.Json);

        private async void ImportFromCsvAsync() => await ImportAsync(ImportFileType.Csv);

        private async void ImportFromDevolutionsAsync() => await ImportAsync(ImportFileType.Devolutions);

        private async void ImportFromRdpAsync() => await ImportAsync(ImportFileType.Rdp);

        private async void ImportFromRdcManAsync() => await ImportAsync(ImportFileType.RdcMan);

        /// <summary>Imports go into the local repository (a vault file) and need a node that takes new items.</summary>
        private bool CanImportVault => CanAdd;

        private bool CanEditFolder => CanModify && _selectedNode is FolderViewModel;

        // A local folder exports itself; a single local repository node exports the whole repository (ExportSelectedItem
        // passes no folder then): the backup of the local connections.
        private bool CanExport => CanCopy || CanAdd;

        private bool CanConnect => _selectedNode != null;

        /// <summary>
        /// A drop on the tree: the dropped entities (one view model or a list of them) are moved into
        /// the selected node as PasteItems does.
        /// </summary>
        private void MoveToSelected(object content) => PasteItems(content);

        private bool CanMoveToSelected(object content) => CanAdd && _selectedNode is FolderViewModel;

        private void RefreshRepositoryAsync() => ReloadSelectedItem();

        /// <summary>Connecting on a folder node opens the sessions of all its connections.</summary>
        private void Connect() => OpenFolder();

        /// <summary>An SSH group is made of the SSH connections of the selected folder, opened together.</summary>
        private void AddSshGroup() => FolderListBy();

        private RepositoryEntityViewModel _selectedFolder => _selectedNode as FolderViewModel;

        private RepositoryEntityViewModel SelectedItem { get => SelectedNode; set => SelectedNode = value; }

        private void SetSelectedItem(RepositoryEntityViewModel item) => SelectedNode = item;

        private Task ImportConnectionsAsync(ImportFileType type) => ImportAsync(type);

        /// <summary>Imports the chosen file type into the selected folder through its repository's content manager.</summary>
        private Task ImportAsync(ImportFileType type) => ContentManagerOnImportFileRequested(type);

        /// <summary>Reads the selected node's level of the tree again.</summary>
        private Task RefreshSelectedNodeAsync()
        {
            ReloadSelectedItem();
            return Task.CompletedTask;
        }

        private Task LoadCurrentLevelAsync(RepositoryEntityViewModel node = null, bool force = false) => RefreshSelectedNodeAsync();

        private const string DeletingFolderMessage = "Deleting folder...";

        /// <summary>Makes the node the selected one and shows it in the explorer (expanding it when asked).</summary>
        private async Task SelectItem(RepositoryEntityViewModel item, bool expand = false)
        {
            SelectedNode = item;
            await TrackNodeExpansion(item, expand);
        }

        private IConfigurationManager _applicationSecurityService => _configurationManager;

        private bool CanRefreshRepository => _selectedNode is RepositoryViewModel repository && !repository.IsLocked;
    }
}
