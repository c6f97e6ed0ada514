/*
 * Presents one secret repository as a tree of folder view models. ConnectToRepository must run
 * first, because every other repository call goes through the adapter it resolves. The load
 * methods build the tree depth-first into Folders and each folder's own Folders collection, and
 * they register each folder by id in a shared map. The UpdateModelBy methods then apply adapter
 * results to both the visible collections and that map. Parent lookups index the map directly, so
 * a folder's parent must already be registered before the folder is added, updated or walked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Managers;
using System.Diagnostics;

namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
    public sealed class RepositoryViewModel : RepositoryEntityViewModel
    {
        private readonly ILifetimeScope _scope;
        private readonly IMapper _mapper;
        private bool _isLocked;
        private bool _isUnlocking;
        public int UnlockStarted;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SecretRepository _repository;
        private MvxObservableCollection<FolderViewModel> _folders = new MvxObservableCollection<FolderViewModel>();
        private ISecretRepositoryAdapter _adapter;
        /// <summary>
        /// Maps folder id to view model across the whole loaded tree. Loading and adding fill it,
        /// and deleting prunes whole subtrees. Parent lookups use the indexer, so an unregistered
        /// parent id throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, FolderViewModel> _idToViewModel = new Dictionary<string, FolderViewModel>();
        private IRepositoryContentManager _contentManager;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _autoload;

        public RepositoryViewModel(ILifetimeScope scope, IMapper mapper)
        {
            _scope = scope;
            _mapper = mapper;

            RepositoryId = Id;
        }

        /// <summary>
        /// Leaves the scope and mapper unset, and ConnectToRepository and every mapping method
        /// depend on them.
        /// </summary>
        public RepositoryViewModel()
        {
        }

        public SecretRepository Repository
        {
            get => _repository;
            set => _repository = value;
        }

        /// <summary>
        /// Both checks read Repository, which must be assigned before either is used.
        /// </summary>
        public bool IsLocalRepository => Repository.Type == SecretRepositoryType.Local;
        public bool IsSecretServerRepository => Repository.Type == SecretRepositoryType.SecretServer;

        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                _isLocked = value;
                // The notification Task is discarded, so the setter does not wait for it, and it
                // notifies even when the value is unchanged.
                var task = RaisePropertyChanged(() => IsLocked);
            }
        }

        public bool IsUnlocking
        {
            get => _isUnlocking;
            set
            {
                _isUnlocking = value;
                var task = RaisePropertyChanged(() => IsUnlocking);
            }
        }


        public MvxObservableCollection<FolderViewModel> Folders
        {
            get => _folders;
            set
            {
                _folders = value;
                var task = RaisePropertyChanged(() => Folders);
            }
        }

        public ISecretRepositoryAdapter Adapter => _adapter;
        public IRepositoryContentManager ContentManager => _contentManager;
        public bool IsAutoload {
            get => _autoload;
            set => _autoload = value;
        }


        public async Task ConnectToRepository()
        {
            // The adapter is resolved by the enum value's name, so SecretRepositoryType.Local
            // looks up the registration named "Local".
            _adapter = _scope.ResolveNamed<ISecretRepositoryAdapter>(Repository.Type.ToString());
            await _adapter.Connect(Repository);

            // Only the Local type gets the local content manager; every other type gets the Secret
            // Server one.
            _contentManager = IsLocalRepository
                ? (IRepositoryContentManager) _scope.Resolve<ILocalRepositoryContentManager>()
                : _scope.Resolve<ISecretServerRepositoryContentManager>();
        }

        public async Task<FolderViewModel> AddFolderToRepository(SecretFolder secretFolder)
        {
            // This only creates and maps the folder; placing it in the tree is left to
            // UpdateModelByAddingFolder.
            var secret = await _adapter.CreateFolder(secretFolder).ConfigureAwait(false);
            var folderViewModel = _mapper.Map<SecretFolder, FolderViewModel>(secret);
            return folderViewModel;
        }

        public async Task DeleteFolderFromRepository(FolderViewModel folderViewModel)
        {
            await _adapter.DeleteFolder(folderViewModel.SecretFolder).ConfigureAwait(false);
        }

        public async Task DeleteSecretFromRepository(SecretViewModel secretViewModel)
        {
            await _adapter.DeleteSecret(secretViewModel.Secret).ConfigureAwait(false);
        }

        public async Task LoadFolderTreeFromRepository()
        {
            var folders = await _adapter.GetChildFolders().ConfigureAwait(false);
            // Sorting descending on a bool puts true first. On a Secret Server repository, the
            // folder whose name matches Resources.SecretsFolder exactly is pinned to the top and
            // the rest follow by name. For example, Zeta, the secrets folder and Alpha become the
            // secrets folder, Alpha, Zeta. On a local repository every key is false, so the order
            // is by name only.
            var folderViewModels = _mapper.Map<IEnumerable<SecretFolder>, IEnumerable<FolderViewModel>>(folders)
                .OrderByDescending(ca => IsSecretServerRepository && string.Compare(ca.Name, Resources.SecretsFolder) == 0)
                .ThenBy(ca => ca.Name)
                .ToList();
            Folders = new MvxObservableCollection<FolderViewModel>(folderViewModels);

            // Root folders are registered in the map only when the private overload pops them.
            var stack = new Stack<FolderViewModel>();
            folderViewModels.ForEach(ca => stack.Push(ca));
            await LoadFolderTreeFromRepository(stack);
        }

        public FolderViewModel GetParentViewModel(FolderViewModel folderView)
        {
            // A null parent id marks a root folder.
            return folderView.SecretFolder.ParentFolderId==null ? null : _idToViewModel[folderView.SecretFolder.ParentFolderId];
        }

        public FolderViewModel GetFolderViewModel(string id)
        {
            return _idToViewModel[id];
        }

        public bool TryGetFolderViewModel(string id,out FolderViewModel model)
        {
            return _idToViewModel.TryGetValue(id, out model);
        }
        /// <summary>
        /// Loads and registers the folder and its whole subtree, but does not place the returned
        /// view model in Folders or in any parent's collection.
        /// </summary>
        public async Task<FolderViewModel> LoadFolderTreeFromRepository(string folderId)
        {
            var secret = await _adapter.GetFolder(folderId).ConfigureAwait(false);
            var folderViewModel = _mapper.Map<FolderViewModel>(secret);
            var stack = new Stack<FolderViewModel>();
            stack.Push(folderViewModel);
            await LoadFolderTreeFromRepository(stack);
            return folderViewModel;
        }

        public void UpdateModelByUpdatingFolder(FolderViewModel folderViewModel, FolderViewModel updatedModel)
        {
            // When the names match ignoring case, the sort position cannot change, so the new
            // model replaces the old one at the same index. IndexOf gives -1 for a missing model,
            // and the indexer then throws.
            if (folderViewModel.Name.ToLowerInvariant() == updatedModel.Name.ToLowerInvariant())
            {
                if (folderViewModel.SecretFolder.ParentFolderId == null)
                {
                    Folders[Folders.IndexOf(folderViewModel)] = updatedModel;
                }
                else
                {
                    var parent = _idToViewModel[folderViewModel.SecretFolder.ParentFolderId];
                    parent.Folders[parent.Folders.IndexOf(folderViewModel)] = updatedModel;
                }
            }
            else
            {
                //We are doing an update and a move in place 
                if (updatedModel.SecretFolder.ParentFolderId == null)
                {
                    // A rename can change the sort position, so the model is removed and
                    // reinserted at the index GetSortIndex computes.
                    Folders.Remove(folderViewModel);
                    var index = GetSortIndex(Folders, updatedModel);
                    Folders.Insert(index, updatedModel);
                }
                else
                {
                    var parent = _idToViewModel[updatedModel.SecretFolder.ParentFolderId];
                    parent.Folders.Remove(folderViewModel);
                    var index = GetSortIndex(parent.Folders, updatedModel);
                    parent.Folders.Insert(index, updatedModel);
                }
            }

            // Keyed by the updated model's id, so an unchanged id overwrites the old entry.
            _idToViewModel[updatedModel.Id] = updatedModel;
        }

        public void UpdateModelByDeletingFolder(FolderViewModel folderView)
        {
            if (folderView.SecretFolder.ParentFolderId == null)
            {
                Folders.Remove(folderView);
            }
            else
            {
                var parent = _idToViewModel[folderView.SecretFolder.ParentFolderId];
                parent.Folders.Remove(folderView);
            }

            // Walks the removed subtree so that descendants leave the map as well. Deleting A,
            // whose children are B and C, with D under B, removes A, C, B and D.
            var stack = new Stack<FolderViewModel>();
            stack.Push(folderView);
            while (stack.Count > 0)
            {
                folderView = stack.Pop();
                _idToViewModel.Remove(folderView.Id);
                foreach (var f in folderView.Folders)
                    stack.Push(f);
            }
        }

        public void UpdateModelByAddingFolder(FolderViewModel folderView)
        {
            if (folderView.SecretFolder.ParentFolderId == null)
            {
                var index = GetSortIndex(Folders, folderView);
                Folders.Insert(index, folderView);
            }
            else
            {
                var parent = _idToViewModel[folderView.SecretFolder.ParentFolderId];
                var index = GetSortIndex(parent.Folders, folderView);
                parent.Folders.Insert(index, folderView);
            }

            _idToViewModel[folderView.Id] = folderView;
        }

        /// <summary>
        /// Each pop registers the folder, makes one adapter call for its children, and replaces its
        /// Folders collection. Children are sorted ascending and then pushed, so the alphabetically
        /// last child is visited first.
        /// </summary>
        private async Task LoadFolderTreeFromRepository(Stack<FolderViewModel> stack)
        {
            //use depth first stack search to load repository
            while (stack.Count > 0)
            {
                var folderVm = stack.Pop();
                _idToViewModel[folderVm.Id] = folderVm;

                var folders = await _adapter.GetChildFolders(folderVm.SecretFolder).ConfigureAwait(false);
                var folderViewModels = _mapper
                    .Map<IEnumerable<SecretFolder>, IEnumerable<FolderViewModel>>(folders).OrderBy(ca => ca.Name).ToList();
                folderVm.Folders = new MvxObservableCollection<FolderViewModel>(folderViewModels);
                folderViewModels.ForEach(ca => stack.Push(ca));
            }
        }

        public async Task<FolderViewModel> GetFolderFormRepository(string id)
        {
            var secret = await _adapter.GetFolder(id).ConfigureAwait(false);
            var folderViewModel = _mapper.Map<FolderViewModel>(secret);
            return folderViewModel;
        }

        /// <summary>
        /// Does nothing when the id is not registered.
        /// </summary>
        public void UpdateModelByDeletingFolder(string id)
        {
            if (_idToViewModel.TryGetValue(id, out var viewModel))
                UpdateModelByDeletingFolder(viewModel);
        }
        /// <summary>
        /// Appends the new folder to a copy and sorts the copy by Name. OrderBy is stable, so a
        /// name equal to an existing one lands after it. For example, Alpha and Delta plus Beta
        /// gives index 1.
        /// </summary>
        private int GetSortIndex(MvxObservableCollection<FolderViewModel> folders, FolderViewModel folderView)
        {

            var list = folders.ToList();
            list.Add(folderView); //we do this to reset the insert sort index
            return list.OrderBy(f => f.Name).ToList().IndexOf(folderView);
        }

        /// <summary>
        /// Pushes ancestors from the nearest upward and then this repository, which ends on top.
        /// For C under B under A, the pushes are B, A, repository, and the pops give repository, A,
        /// B. The folder itself is not included.
        /// </summary>
        public Stack<object> GetParents(FolderViewModel folderViewModel)
        {
            var retStack = new Stack<object>();
            while (folderViewModel.SecretFolder.ParentFolderId != null)
            {
                var parent = _idToViewModel[folderViewModel.SecretFolder.ParentFolderId];
                retStack.Push(parent);
                folderViewModel = parent;
            }
            retStack.Push(this);
            return retStack;
        }

        /// <summary>
        /// Delegates to the adapter and leaves the loaded view models unchanged.
        /// </summary>
        public Task RefreshFolderCacheInRepository()
        {
            return _adapter.RefreshFoldersCache();
        }

        public async Task<SecretViewModel> AddSecretToRepository(Secret secret)
        {
            var newSecret = await _adapter.CreateSecret(secret).ConfigureAwait(false);
            var vm = _mapper.Map<SecretViewModel>(newSecret);
            return vm;
        }

        public async Task<FolderViewModel> UpdateFolderInRepository(SecretFolder folder)
        {
            var updatedFolder = await _adapter.UpdateFolder(folder).ConfigureAwait(false);
            var folderView = _mapper.Map<FolderViewModel>(updatedFolder);
            return folderView;
        }

        public async Task<SecretViewModel> UpdateSecretInRepository(Secret secret)
        {
            var updatedSecret = await _adapter.UpdateSecret(secret).ConfigureAwait(false);
            var secretView = _mapper.Map<SecretViewModel>(updatedSecret);
            return secretView;
        }

        /// <summary>
        /// Clears username and password on the shared SecretFolder objects of every registered
        /// folder with embedded credentials. Folders not in the map are untouched.
        /// </summary>
        internal void SanitizeAllFolderCredentials()
        {
           foreach (var view in _idToViewModel.Values)
            {
                if (view.SecretFolder.Credentials is EmbededCredentials credentials)
                {
                    credentials.UserName = null;
                    credentials.Password = null;
                }

            }
        }

        /// <summary>
        /// Makes one sequential adapter call per folder holding Secret Server credentials and
        /// copies back only the Credentials. With no ConfigureAwait here, each await resumes on the
        /// captured context.
        /// </summary>
        public async Task UpdateFoldersSecretServerCredentials()
        {
           foreach (var view in _idToViewModel.Values)
            {
                if (view.SecretFolder.Credentials is SecretServerCredentials)
                {
                    var updatedFolder = await _adapter.GetFolder(view.Id);
                    view.SecretFolder.Credentials = updatedFolder.Credentials;
                }

            }
        }

        /// <summary>
        /// A null folder view model is passed through to the adapter as a null folder.
        /// </summary>
        internal async Task MoveSecretInRepository(FolderViewModel folderViewModel, SecretViewModel secretViewModel)
        {
            await _adapter.MoveSecret(folderViewModel?.SecretFolder, secretViewModel.Secret).ConfigureAwait(false);
        }

        internal async Task<FolderViewModel> MoveFolderInRepository(FolderViewModel folderViewModel, FolderViewModel destinationViewModel)
        {
            // The source may be null, but the destination is dereferenced and must be set. The
            // tree is not updated here; the caller gets only the mapped result.
            var updatedFolder = await _adapter.MoveFolder(folderViewModel?.SecretFolder, destinationViewModel.SecretFolder).ConfigureAwait(false);
            var folderView = _mapper.Map<FolderViewModel>(updatedFolder);
            return folderView;
        }
    }
}
