using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// The explorer's own commands (ExplorerViewModel ctor) name handlers no piece declares; each is
    /// joined here to the body or can-execute rule that stands under another name.
    /// </summary>
    public partial class ExplorerViewModel
    {
        /// <summary>Focus moving between the tree and the explorer changes which selection the commands act on.</summary>
        private void RepositoryTreeViewFocusChangedHandler(bool focused) => UpdateCommands();

        private void ParentClickHandler(object item) => OnFolderItemClicked(item);

        private void MoveToSelectedHandler(object items) => OnMoveItems(items);

        private void CreateFolderHandler() => CreateFolderAsync(null);

        private bool CanCreateFolder() => CreateFolderCommandCanExecute();

        private bool CanDuplicate() => selectedItem != null && !selectedItem.IsFolder && CanAdd;

        private void CreateRdpHandler() => CreateRdpSecret();

        private bool CanCreateRdp() => CreateSecretCommandCanExecute();

        private void CreateSshHandler() => CreateSshKeySecret();

        private bool CanCreateSsh() => CreateSecretCommandCanExecute();

        private async void UnlockRepositoryHandler() => await _configurationManager.UnlockRepository(_repository?.Id ?? _selectedRepositoryId);

        private bool CanUnlockRepository() => UnlockRepositoryCanExecute();

        private async void ConnectToRepositoryHandler() => await LoadOrReconnectRepository(_selectedRepositoryId);

        private bool CanConnectToRepository() => !string.IsNullOrEmpty(_selectedRepositoryId);
    }
}
