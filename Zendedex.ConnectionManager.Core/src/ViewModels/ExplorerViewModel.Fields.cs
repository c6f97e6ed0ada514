using System.Threading;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// The explorer's pieces name its fields in their own ways; each name
    /// is pointed here at the field the class holds.
    /// </summary>
    public partial class ExplorerViewModel
    {
        // readable pieces (FolderSelection, MoveAndDuplicate)
        private string selectedRepositoryId { get => _selectedRepositoryId; set => _selectedRepositoryId = value; }
        private RepositoryViewModel repoValue => _repository;
        private IRepositoryContentManager contentManager => ContentManager;
        private RepositoryViewModel repositoryViewModel => _repository;
        private readonly SemaphoreSlim folderSelectionLock = new SemaphoreSlim(1, 1);
        private RepositoryFolderSelectedMessage selectedFolderAndRepositoryKeys { get => _lastFolderSelectedMessage; set => _lastFolderSelectedMessage = value; }
    }
}
