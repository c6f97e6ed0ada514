using System.Threading;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// The explorer's pieces name its fields in their own ways (one piece obfuscated); each name
    /// is pointed here at the field the class holds.
    /// </summary>
    public partial class ExplorerViewModel
    {
        // obfuscated piece (Paging)
        private IAppMenuSharedCommandManager c4461da4d6cf88a74e170fba10130a28f => _sharedCommands;
        private SecretRepositoryEntityConnectionType c323af117c6e205efabad998dcd8f3392 { get => _currentSecretRepositoryEntityConnectionType; set => _currentSecretRepositoryEntityConnectionType = value; }
        private bool c30886df38f5ecd79402814481052d7b5 => _canRemoteModify;
        private RepositoryFolderSelectedMessage cbc79e057316d8de8f533154df689d65e { get => _lastFolderSelectedMessage; set => _lastFolderSelectedMessage = value; }
        private RepositoryViewModel c6083c6782a5f63332cfb1c1a764257d9 => _repository;
        private RepositoryViewModel c6fb1c0c3b38f27f809c1fd2f3cf2b0f8 => _repository;
        private MvxSubscriptionToken c57a51363f2e3f20a75910ad27aa02933 => _repo_locked_subscriber;
        private MvxSubscriptionToken c08432b8cfade0b3ad8f15dc33163a01b => _repo_unlocked_subscriber;
        private MvxSubscriptionToken c9e1ed32945be3297e5b942a5eb723662 => _clear_local_credentials_subscriber;
        private MvxSubscriptionToken cc43f1a5a2c2e7d98849c7d4f376ef65d => _copy_paste_command_changed_subscriber;
        private MvxSubscriptionToken c5e7a1a81235fa0f4899980b413be200f => _repository_tree_selected_item_changed_subscriber;
        private MvxSubscriptionToken c870bc9a035345f86ac9905b319983cce => _repo_unlock_started_subscriber;
        private MvxSubscriptionToken ca9455bca2e1315afb7aba6c6fdcfdac6 => _repo_unlock_canceled_subscriber;

        // readable pieces (FolderSelection, MoveAndDuplicate)
        private string selectedRepositoryId { get => _selectedRepositoryId; set => _selectedRepositoryId = value; }
        private RepositoryViewModel repoValue => _repository;
        private IRepositoryContentManager contentManager => ContentManager;
        private RepositoryViewModel repositoryViewModel => _repository;
        private readonly SemaphoreSlim folderSelectionLock = new SemaphoreSlim(1, 1);
        private RepositoryFolderSelectedMessage selectedFolderAndRepositoryKeys { get => _lastFolderSelectedMessage; set => _lastFolderSelectedMessage = value; }
    }
}
