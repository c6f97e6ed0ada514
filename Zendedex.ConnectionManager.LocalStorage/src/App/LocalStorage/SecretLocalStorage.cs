/*
 * Holds the whole local data set in memory as concurrent dictionaries. Repositories, folders and
 * secrets are keyed by id, recent secrets by storage key, and favourites by id. Two parent indexes
 * give every folder and the local repository root their child lists. Load fills the maps from the
 * content file store after upgrading older data, and Save writes a snapshot back on a background
 * task. Getters return mapper-made copies, and updates map the caller's values onto the stored
 * instances. Moves, copies, deletes and renames walk the parent indexes with explicit stacks and
 * rebuild FolderPath and FullPath from each parent's FullPath.
 */
using AutoMapper;
using MvvmCross.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Exceptions;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    /// <summary>
    /// Only SaveInternal holds the semaphore. Every other method changes the maps without it, and
    /// each single operation goes through ConcurrentDictionary.
    /// </summary>
    internal class SecretLocalStorage : ILocalStorage
    {
        /// <summary>
        /// Only the 15 most recent entries by ConnectedOn are returned and persisted. Older ones
        /// stay in memory until unload.
        /// </summary>
        private const int MAX_RECENT_SECRETS = 15;
        /// <summary>
        /// Null until Load, Create or UpdateUserSettings sets it. Unload sets it back to null.
        /// </summary>
        private UserSettings _userSettings;
        /// <summary>
        /// Holds every repository by id: at most one local repository as tracked by
        /// _localRepositoryId, plus any server repositories.
        /// </summary>
        private ConcurrentDictionary<string, SecretRepository> _repositories = new ConcurrentDictionary<string, SecretRepository>();
        private readonly IContentFileStore _contentFileStore;
        private readonly IMapper _mapper;
        private readonly IAppSettings _appSettings;
        private readonly IMvxLog _logger;
        /// <summary>
        /// Folders and secrets are stored here as the same instances that the parent indexes and
        /// _favorites refer to. A change made to an instance through one map is therefore seen
        /// through all of them.
        /// </summary>
        private ConcurrentDictionary<string, SecretFolder> _folders = new ConcurrentDictionary<string, SecretFolder>();
        private ConcurrentDictionary<string, Secret> _secrets = new ConcurrentDictionary<string, Secret>();
        /// <summary>
        /// Keyed by each entry's GetStorageKey value rather than by Id.
        /// </summary>
        private ConcurrentDictionary<string, RecentSecret> _recentSecrets = new ConcurrentDictionary<string, RecentSecret>();
        /// <summary>
        /// Parent id to child folders. Root-level folders use the local repository id as their key,
        /// and every folder also gets its own, possibly empty, entry.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>> _folderParents = new ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>>();
        /// <summary>
        /// Parent id to child secrets, keyed the same way as _folderParents.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, Secret>> _secretParents = new ConcurrentDictionary<string, ConcurrentDictionary<string, Secret>>();
        /// <summary>
        /// Holds the same folder and secret instances as _folders and _secrets. GetFavorites hands
        /// out copies of them.
        /// </summary>
        private ConcurrentDictionary<string, SecretRepositoryEntity> _favorites = new ConcurrentDictionary<string, SecretRepositoryEntity>();
        /// <summary>
        /// Null when no local repository is loaded. Root folders and secrets are filed under this
        /// id in the parent indexes.
        /// </summary>
        private string _localRepositoryId = null;
        /// <summary>
        /// Initial and maximum count of 1, so only one SaveInternal runs at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only stores the dependencies. The maps stay empty until Create or Load fills them.
        /// </summary>
        public SecretLocalStorage(IContentFileStore contentFileStore,
            IMapper mapper, IMvxLogProvider loggerProvider, IAppSettings appSettings)
        {
            _contentFileStore = contentFileStore;
            _mapper = mapper;
            _appSettings = appSettings;
            _logger = loggerProvider.GetLogFor<SecretLocalStorage>();
        }

        public string LocalRepositoryId => _localRepositoryId;

        /// <summary>
        /// Only Load sets this and only Unload clears it. AddRepository and DeleteRepository leave
        /// it unchanged.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Fails if the storage is already loaded. It writes a fresh file holding one local
        /// repository before loading it.
        /// </summary>
        public void Create(string localRepositoryName)
        {
            if (IsLoaded)
                throw new InvalidOperationException();

            // The new content carries the current OsType, so the OS-change reset in UpdateContent
            // does not run when this file is loaded on the same kind of machine.
            Content content = CreateContent(localRepositoryName, null);
            // This write is synchronous, unlike Save, so the file exists before Load reads it
            // back.
            _contentFileStore.SaveContent(content);
            Load();
        }

        public void Load()
        {
            if (IsLoaded)
                throw new InvalidOperationException();

            // IsLoaded is set only after the upgrade and indexing have finished, so a failure in
            // either leaves IsLoaded false.
            Content content = _contentFileStore.LoadContent();
            Load(content);
            IsLoaded = true;
        }

        public void Unload()
        {
            if (!IsLoaded)
                throw new InvalidOperationException();

            // Each map is replaced with a new empty one instead of being cleared, so code still
            // enumerating an old map is unaffected. This also restores usable maps after
            // DeleteRepository has set them to null.
            IsLoaded = false;
            _repositories = new ConcurrentDictionary<string, SecretRepository>();
            _folders = new ConcurrentDictionary<string, SecretFolder>();
            _secrets = new ConcurrentDictionary<string, Secret>();
            _recentSecrets = new ConcurrentDictionary<string, RecentSecret>();
            _folderParents = new ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>>();
            _secretParents = new ConcurrentDictionary<string, ConcurrentDictionary<string, Secret>>();
            _favorites = new ConcurrentDictionary<string, SecretRepositoryEntity>();
            _userSettings = null;
            _localRepositoryId = null;
        }

        /// <summary>
        /// Fire-and-forget: returns before the write completes, and failures are only logged. The
        /// semaphore makes overlapping saves write one at a time.
        /// </summary>
        public void Save()
        {
            // The returned task is discarded. SaveInternal catches its own exceptions, so none
            // reach the caller and none go unobserved.
            var _ = Task.Run(SaveInternal);
        }

        private async Task SaveInternal()
        {
            // WaitAsync queues later saves behind the one in progress.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // The snapshot is taken inside the lock, so a later Save always writes a state at
                // least as new as an earlier one.
                Content content = SerializeContent();
                // The store is called synchronously while the semaphore is held.
                _contentFileStore.SaveContent(content);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to write in storage", new[] { ex });
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public IEnumerable<SecretRepository> GetRepositories()
        {
            // ConcurrentDictionary.Values returns a snapshot, so the set of repositories is fixed
            // at call time. The clones, however, are made each time the result is enumerated.
            return _repositories.Values.Select(_ => GetClonedRepository(_));
        }

        /// <summary>
        /// Adding a local repository discards all existing folders, secrets and favourites, and it
        /// becomes the only local repository id.
        /// </summary>
        public SecretRepository AddRepository(SecretRepository repositoryToAdd)
        {
            // Only the name is checked here. The type check happens inside GetClonedRepository,
            // which throws for any type other than Local or SecretServer.
            if (string.IsNullOrEmpty(repositoryToAdd.Name))
            {
                throw new InvalidOperationException();
            }

            // Cloning first means the caller's object is never changed, including when its
            // credentials are cleared below.
            var result = GetClonedRepository(repositoryToAdd);
            // A new id is always issued, so any id the caller sets is ignored.
            result.Id = CreateId();

            if (result is SecretServerRepository secretServerRepositoryAdd)
            {
                // For a server repository that is not set to store credentials, the user name and
                // password are never kept, not even in memory.
                if (!secretServerRepositoryAdd.StoreCredentialsInLocalStorage)
                {
                    secretServerRepositoryAdd.UserName = null;
                    secretServerRepositoryAdd.Password = null;
                }
            }
            else if (result is LocalRepository localRepository)
            {
                // The new local repository starts with empty parent indexes. AddFolderToParent and
                // AddSecretToParent create its root child lists on first use. Reassigning the maps
                // here also makes them usable again after DeleteRepository has nulled them.
                _localRepositoryId = result.Id;
                _folders = new ConcurrentDictionary<string, SecretFolder>();
                _secrets = new ConcurrentDictionary<string, Secret>();
                _folderParents = new ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>>();
                _secretParents = new ConcurrentDictionary<string, ConcurrentDictionary<string, Secret>>();
                _favorites = new ConcurrentDictionary<string, SecretRepositoryEntity>();
            }

            // Stored under the new id. The value returned is a further copy, so the caller cannot
            // change the stored instance.
            _repositories[result.Id] = result;

            return GetClonedRepository(result);
        }

        /// <summary>
        /// The secret must belong to the current local repository, and its parent folder, when set,
        /// must exist. The caller's object is stripped of credentials in place when saving them is
        /// not allowed.
        /// </summary>
        public Secret AddSecret(Secret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            // Because the repository id must equal _localRepositoryId, this throws whenever no
            // local repository is loaded, since a non-empty id never equals null.
            if (string.IsNullOrEmpty(secret.SecretRepositoryId) ||
                secret.SecretRepositoryId != _localRepositoryId ||
                string.IsNullOrEmpty(secret.Name))
            {
                throw new InvalidOperationException();
            }

            // A null ParentFolderId puts the secret at the repository root. Any other value must
            // name a folder that is already stored.
            if (secret.ParentFolderId != null)
            {
                if (!_folders.ContainsKey(secret.ParentFolderId))
                {
                    throw new InvalidOperationException();
                }
            }

            if (!_appSettings.IsSavingCredentialsForLocalSecretsAllowed)
            {
                RemoveSecretLocalCredentials(secret);
            }

            // CloneSecret throws InvalidOperationException for any type other than RDP or SSH.
            secret = CloneSecret(secret);
            // Paths are computed before the id is set, because they depend only on the parent and
            // the name. For example, a secret "web" under a folder whose full path is "Repo\Prod"
            // gets FolderPath "Repo\Prod" and FullPath "Repo\Prod\web".
            secret.FolderPath = GetSecretFolderPath(secret);
            secret.FullPath = GetSecretFullPath(secret);
            // Any Id already on the incoming secret is replaced by a new GUID string.
            secret.Id = CreateId();
            // The stored copy and the returned copy are separate instances, so later changes by
            // the caller do not touch storage.
            var cloned = CloneSecret(secret);
            _secrets[cloned.Id] = cloned;
            // The secret is filed under its ParentFolderId, or under the local repository id when
            // it sits at the root.
            AddSecretToParent(cloned);

            // The favourite flag is not applied here, so a secret added with IsFavorite set enters
            // _favorites only after a later update or move.
            return secret;
        }

        public SecretFolder AddFolder(SecretFolder folderToCreate)
        {
            // Follows the same repository, name and parent rules as AddSecret.
            if (string.IsNullOrEmpty(folderToCreate.SecretRepositoryId) ||
                folderToCreate.SecretRepositoryId != _localRepositoryId ||
                string.IsNullOrEmpty(folderToCreate.Name))
            {
                throw new InvalidOperationException();
            }

            if (folderToCreate.ParentFolderId != null)
            {
                if (!_folders.ContainsKey(folderToCreate.ParentFolderId))
                {
                    throw new InvalidOperationException();
                }
            }

            if (!_appSettings.IsSavingCredentialsForLocalSecretsAllowed)
            {
                // Folders lose only their embedded user name and password. There is no per-type
                // step like the one for SSH secrets.
                RemoveFolderLocalCredentials(folderToCreate);
            }

            // The first map copies the caller's folder, so the path and id below are set on a new
            // object. The caller's instance keeps its original Id.
            folderToCreate = _mapper.Map<SecretFolder>(folderToCreate);
            folderToCreate.FolderPath = GetSecretFolderPath(folderToCreate);
            folderToCreate.FullPath = GetSecretFullPath(folderToCreate);
            folderToCreate.Id = CreateId();

            // result is stored and indexed, while folderToCreate, a separate copy, is returned.
            // Changes the caller makes to the return value therefore do not reach storage.
            var result = _mapper.Map<SecretFolder>(folderToCreate);

            // Empty child containers are created up front. MoveFolder and CopyFolder index them
            // without TryGetValue.
            AddFolderContainers(result);
            _folders[folderToCreate.Id] = result;
            // As with AddSecret, IsFavorite is not applied to _favorites at this point.
            AddFolderToParent(result);
            return folderToCreate;
        }

        public void DeleteSecret(Secret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            if (string.IsNullOrEmpty(secret.SecretRepositoryId) ||
                secret.SecretRepositoryId != _localRepositoryId)
            {
                throw new InvalidOperationException();
            }

            // A secret is looked up under the parent id the caller passes, so a stale
            // ParentFolderId leaves it in its old parent list.
            var parentId = secret.ParentFolderId ?? secret.SecretRepositoryId;
            if (_secretParents.TryGetValue(parentId, out var childSecrets))
            {
                childSecrets.TryRemove(secret.Id, out _);
            }

            // For an unknown id, the parent removal above finds nothing, so this exception is
            // thrown with the maps unchanged.
            if (!_secrets.TryRemove(secret.Id, out _))
            {
                throw new SecretNotExistException(secret);
            }

            // Only the Id of the caller's object is used to drop the favourite entry.
            RemoveFavorite(secret);
        }

        public void DeleteFolder(SecretFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            if (string.IsNullOrEmpty(folder.SecretRepositoryId) ||
                folder.SecretRepositoryId != _localRepositoryId)
            {
                throw new InvalidOperationException();
            }

            // Unlike DeleteSecret, existence is checked before anything changes, so an unknown
            // folder throws with the maps untouched.
            if (!_folders.ContainsKey(folder.Id))
            {
                throw new FolderNotExistException(folder);
            }

            // The second pass removes this folder's favourite again. TryRemove simply returns
            // false the second time.
            RemoveFavorite(folder);

            // The parent id comes from the caller's object, so this step depends on an up-to-date
            // ParentFolderId in the same way DeleteSecret does.
            var parentId = folder.ParentFolderId ?? folder.SecretRepositoryId;
            if (_folderParents.TryGetValue(parentId, out var childFolders))
            {
                childFolders.TryRemove(folder.Id, out _);
            }

            // First pass collects the whole subtree. The second stack pops in reverse, so the
            // deepest folders are removed first.
            var deleteStack = new Stack<string>();
            deleteStack.Push(folder.Id);
            var deleteStackQueue = new Stack<string>();
            string currentFolderId;
            while (deleteStack.Count > 0)
            {
                currentFolderId = deleteStack.Pop();
                deleteStackQueue.Push(currentFolderId);
                if (_folderParents.TryGetValue(currentFolderId, out childFolders))
                {
                    childFolders.Keys.ToList().ForEach(_ => deleteStack.Push(_));
                }
            }

            // Example: with A containing B and B containing C, the first loop pops A, B and C and
            // pushes them in that order. This loop then removes C, then B, then A.
            while (deleteStackQueue.Count > 0)
            {
                currentFolderId = deleteStackQueue.Pop();
                if (_folders.TryRemove(currentFolderId, out var removedFolder))
                {
                    RemoveFavorite(removedFolder);
                    _folderParents.TryRemove(currentFolderId, out ConcurrentDictionary<string, SecretFolder> _);
                    // The secrets directly inside each removed folder leave _secrets and
                    // _favorites. Their list goes away together with the folder's _secretParents
                    // entry.
                    _secretParents.TryRemove(currentFolderId, out ConcurrentDictionary<string, Secret> childSecrets);
                    childSecrets?.Values.Select(_ => _.Id).ToList().ForEach(secretId =>
                    {
                        _secrets.TryRemove(secretId, out var removedSecret);
                        RemoveFavorite(removedSecret);
                    });
                }
            }
        }

        /// <summary>
        /// An empty id throws ArgumentException and an unknown id throws EntityNotFoundException.
        /// Otherwise a clone is returned.
        /// </summary>
        public Secret GetSecret(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException(nameof(id));

            if (!_secrets.TryGetValue(id, out Secret secret))
                throw new EntityNotFoundException();

            return CloneSecret(secret);
        }

        /// <summary>
        /// Same rules as GetSecret. The folder is copied through the same-type map.
        /// </summary>
        public SecretFolder GetFolder(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException(nameof(id));

            if (!_folders.TryGetValue(id, out SecretFolder folder))
                throw new EntityNotFoundException();

            return _mapper.Map<SecretFolder>(folder);
        }

        /// <summary>
        /// Same rules as GetSecret. The copy is made by GetClonedRepository according to the
        /// repository type.
        /// </summary>
        public SecretRepository GetRepository(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException(nameof(id));

            if (!_repositories.TryGetValue(id, out SecretRepository repository))
                throw new EntityNotFoundException();

            return GetClonedRepository(repository);
        }

        /// <summary>
        /// An empty id throws. Otherwise only the presence of the key is tested.
        /// </summary>
        public bool ContainsRepository(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException(nameof(id));
            return _repositories.TryGetValue(id, out var _);
        }

        public void UpdateUserSettings(UserSettings settings)
        {
            // Stores a copy, so later changes to the caller's object do not reach storage. This
            // method does not call Save.
            _userSettings = _mapper.Map<UserSettings>(settings);
        }

        public UserSettings GetUserSettings()
        {
            // Returns a copy, so changes to it take effect only through UpdateUserSettings.
            return _mapper.Map<UserSettings>(_userSettings);
        }

        /// <summary>
        /// Strips the stored instances in place regardless of the app setting. Recent secrets and
        /// repositories are not touched, and the change reaches the file only on the next Save.
        /// </summary>
        public void ClearAllSecretsCredentials()
        {
            foreach (var secret in _secrets.Values)
            {
                RemoveSecretLocalCredentials(secret);
            }

            foreach (var folder in _folders.Values)
            {
                RemoveFolderLocalCredentials(folder);
            }
        }

        public void ClearAllSecretServerCredentials()
        {
            // Resets every server repository in place. Because StoreCredentialsInLocalStorage is
            // turned off, later updates and saves keep dropping these credentials until the flag
            // is set again.
            _repositories.Values.ToList().ForEach(_ =>
            {
                if (_ is SecretServerRepository secretServerRepository)
                {
                    secretServerRepository.IsAutoload = false;
                    secretServerRepository.UserName = null;
                    secretServerRepository.Password = null;
                    secretServerRepository.StoreCredentialsInLocalStorage = false;
                }
            });
        }
        public IEnumerable<SecretFolder> GetChildFolders(SecretFolder folder)
        {
            // A null folder means the root of the local repository.
            if (_folderParents.TryGetValue(folder?.Id ?? this._localRepositoryId, out ConcurrentDictionary<string, SecretFolder> childFolders))
            {
                return _mapper.Map<IEnumerable<SecretFolder>>(childFolders.Values).ToList();
            }
            else
            {
                // A folder id without a child list yields an empty list, so an unknown folder is
                // not reported as an error.
                return new List<SecretFolder>();
            }
        }

        public IEnumerable<Secret> GetChildSecrets(SecretFolder folder)
        {
            // Uses the same lookup as GetChildFolders, but over the secret index. Each secret is
            // cloned.
            if (_secretParents.TryGetValue(folder?.Id ?? this._localRepositoryId, out ConcurrentDictionary<string, Secret> childFolders))
            {
                return childFolders.Values.Select(_ => CloneSecret(_)).ToList();
            }
            else
            {
                return new List<Secret>();
            }
        }

        /// <summary>
        /// ScrollToEntity switches to a mode that returns everything up to one page past the
        /// target, ignoring Offset.
        /// </summary>
        public GetEntitiesResult GetEntities(GetEntitiesRequest request)
        {
            if (string.IsNullOrEmpty(request.SortColumn))
            {
                throw new ArgumentException("SortColumn is required");
            }

            if (request.ScrollToEntity != null)
            {
                return GetEntitiesScrollTo(request);
            }

            int folderCount = 0;
            int secretCount = 0;
            // In secrets-only mode, Offset and PageSize apply directly to the filtered and ordered
            // secrets.
            if (request.ReturnSecretsOnly)
            {
                var secrets = GetSecrets(request, request.Offset, request.PageSize, out secretCount);
                return new GetEntitiesResult
                {
                    TotalCount = secretCount,
                    Entities = secrets.ToList<SecretRepositoryEntity>()
                };
            }

            var result = new List<SecretRepositoryEntity>();
            // Folders come before secrets in a page. skipped is the number of folders within
            // Offset+PageSize, so the offset into secrets is what remains of Offset after the
            // folders.
            result.AddRange(GetFolders(request, out int skipped, out folderCount));

            if (result.Count() < request.PageSize)
            {
                // For example, with Offset 30, PageSize 20 and 25 matching folders, no folder
                // lands in the page, so secrets start at 30-25=5 and 20 are taken. Once a page
                // holds folders, secrets always start from 0.
                var total = result.Count() > 0 ? 0 : request.Offset - skipped;
                // count is the room left in the page. Example: with Offset 10, PageSize 20 and 25
                // matching folders, folders 10 to 24 fill 15 slots. total is then 0 and count is
                // 5, so the first 5 secrets complete the page.
                var count = request.PageSize - result.Count();
                var secrets = GetSecrets(request, total, count, out secretCount);
                result.AddRange(secrets);
            }
            return new GetEntitiesResult { TotalCount = folderCount + secretCount, Entities = result };
        }

        public SecretFolder UpdateFolder(SecretFolder folder)
        {
            if (string.IsNullOrEmpty(folder.SecretRepositoryId) ||
                folder.SecretRepositoryId != _localRepositoryId ||
                string.IsNullOrEmpty(folder.Name))
            {
                throw new InvalidOperationException();
            }

            if (!_appSettings.IsSavingCredentialsForLocalSecretsAllowed)
            {
                RemoveFolderLocalCredentials(folder);
            }

            // Throws KeyNotFoundException for an unknown id. The stored instance is updated in
            // place.
            var existingfolder = _folders[folder.Id];
            // Map(source, destination) writes onto the stored instance. The parent index and
            // _favorites share that instance, so they see the change without anything being
            // re-added.
            var mapped = _mapper.Map(folder, existingfolder);
            // The favourite entry follows the IsFavorite flag as it stands after the update.
            AddRemoveFavorite(existingfolder);

            // A rename changes the paths of every descendant, so the whole subtree is walked and
            // each folder's path is fixed before its children are pushed.
            var pendingVisit = new Stack<SecretFolder>();
            pendingVisit.Push(existingfolder);

            while (pendingVisit.Count > 0)
            {
                var curr = pendingVisit.Pop();
                // Example: renaming "Prod" to "Live" under repository "Repo" changes its FullPath
                // from "Repo\Prod" to "Repo\Live". A child secret "web" then gets "Repo\Live\web".
                curr.FullPath = GetSecretFullPath(curr);
                curr.FolderPath = GetSecretFolderPath(curr);
                if (_secretParents.TryGetValue(curr.Id, out ConcurrentDictionary<string, Secret> childSecrets))
                {
                    childSecrets.Values.ToList().ForEach(childSecret =>
                    {
                        childSecret.FullPath = GetSecretFullPath(childSecret);
                        childSecret.FolderPath = GetSecretFolderPath(childSecret);
                    });
                }
                if (_folderParents.TryGetValue(curr.Id, out ConcurrentDictionary<string, SecretFolder> childFolders))
                {
                    childFolders.Values.ToList().ForEach(pendingVisit.Push);
                }
            }

            // Returns a copy of the updated stored folder.
            return _mapper.Map<SecretFolder>(existingfolder);
        }

        public Secret MoveSecret(Secret secret, SecretFolder destinationFolder)
        {
            if (destinationFolder!=null)
            {
                // The destination must be an existing folder of the local repository. A null
                // destination means the root.
                ValidatedRepositoryEntity(destinationFolder, nameof(destinationFolder));
            }
            ValidatedRepositoryEntity(secret, nameof(secret));
            // A null destination means the repository root, so a root secret moved to null is
            // rejected here.
            if (destinationFolder?.Id == secret.ParentFolderId)
            {
                throw new InvalidOperationException("Secret is already in this folder");
            }

            // The stored instance is moved, so all its stored members are kept. The caller's
            // object supplies only Id and the current ParentFolderId. An unknown Id throws
            // KeyNotFoundException here, before anything is removed.
            var fullSecret = _secrets[secret.Id];
            // DeleteSecret also drops the favourite. AddRemoveFavorite restores it from the
            // IsFavorite flag.
            DeleteSecret(secret);
            // Paths are rebuilt from the new parent. Example: moving "web" into a folder whose
            // FullPath is "Repo\Ops" gives FolderPath "Repo\Ops" and FullPath "Repo\Ops\web".
            fullSecret.ParentFolderId = destinationFolder?.Id;
            fullSecret.FolderPath = GetSecretFolderPath(fullSecret);
            fullSecret.FullPath = GetSecretFullPath(fullSecret);
            // A new clone replaces the stored instance. The old one was already dropped from the
            // maps by DeleteSecret.
            var cloned = CloneSecret(fullSecret);
            _secrets[cloned.Id] = cloned;
            AddRemoveFavorite(cloned);
            AddSecretToParent(cloned);
            return CloneSecret(cloned);
        }

        public Secret CopySecret(Secret secret, SecretFolder destinationFolder)
        {
            if (destinationFolder!=null)
            {
                ValidatedRepositoryEntity(destinationFolder, nameof(destinationFolder));
            }
            ValidatedRepositoryEntity(secret, nameof(secret));

            // The copy is made from the caller's object, not from storage, so it carries whatever
            // values the caller passed. AddSecret then gives it a new id and paths, checks the
            // destination, and strips credentials if storing them is not allowed.
            Secret clone = CloneSecret(secret);
            clone.ParentFolderId = destinationFolder?.Id;
            clone.IsFavorite = false;
            return AddSecret(clone);
        }

        public IEnumerable<SecretFolder> GetFolders()
        {
            return _mapper.Map<IEnumerable<SecretFolder>>(_folders.Values).ToList();
        }

        public IEnumerable<Secret> GetSecrets()
        {
            // Returns every secret of the local repository, cloned, regardless of which folder
            // holds it.
            return _secrets.Values.Select(_ => this.CloneSecret(_)).ToList();
        }

        /// <summary>
        /// Walks up the parent chain from folderToTest. A null folderToTest, which is the root, is
        /// never counted as a descendant.
        /// </summary>
        public bool IsParent(SecretFolder folderToTest, SecretFolder parentFolder)
        {
            if (folderToTest == null)
                return false;

            do
            {
                // Only Ids are compared. Example: with C inside B inside A, IsParent(C, A) checks
                // C, then B, then A, and returns true.
                if (folderToTest.Id == parentFolder.Id)
                    return true;

                // The _folders indexer throws KeyNotFoundException if any parent id along the
                // chain is not stored.
                folderToTest = folderToTest.ParentFolderId != null ? _folders[folderToTest.ParentFolderId] : null;

            } while (folderToTest != null);

            return false;
        }

        public SecretFolder MoveFolder(SecretFolder folderToMove, SecretFolder destinationFolder)
        {
            ValidatedRepositoryEntity(folderToMove, nameof(folderToMove));
            if (destinationFolder != null)
            {
                ValidatedRepositoryEntity(destinationFolder, nameof(destinationFolder));
            }
            // A root-level folder moved to a null destination counts as already being in place.
            if (destinationFolder?.Id == folderToMove.ParentFolderId)
            {
                throw new InvalidOperationException("Folder is already in this folder");
            }
            if (destinationFolder?.Id == folderToMove.Id)
            {
                throw new InvalidOperationException("Parent folder and child folder are same");
            }
            // This is true when the destination lies anywhere below the folder being moved. A null
            // destination is never below it.
            if (IsParent(destinationFolder, folderToMove))
            {
                throw new InvalidOperationException("Cannot move folder into its own subfolders");
            }
            var folderToMoveFull = _folders[folderToMove.Id];
            // The folder has to leave its old parent's list before ParentFolderId changes, because
            // RemoveFolderFromParent finds that list through the current parent id.
            RemoveFolderFromParent(folderToMoveFull);
            folderToMoveFull.ParentFolderId = destinationFolder?.Id;
            // Maps each visited source id to the folder that ends up holding its content. That is
            // the existing same-name folder when the two are merged, or the moved folder itself
            // otherwise. The return value is read from this map.
            var cachedFolders = new Dictionary<string, SecretFolder>();
            var pendingVisit = new Stack<SecretFolder>();
            pendingVisit.Push(folderToMoveFull);
            while (pendingVisit.Count > 0)
            {
                var curr = pendingVisit.Pop();
                // GetParentId falls back to SecretRepositoryId for a root folder. Validation has
                // already required that id to equal _localRepositoryId.
                var parentFolders = _folderParents[GetParentId(curr)];
                // Names are compared case-insensitively. When the destination already has a folder
                // with the same name, the moved folder is merged into it: its secrets move across,
                // its child folders are pushed to merge in turn, and the folder itself is removed.
                var currFolder = parentFolders.Values.FirstOrDefault((folder) => string.Compare(folder.Name, curr.Name, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0);
                // Example: moving "Logs" into D, where D already has "logs", re-parents the
                // secrets of the moved Logs to D's "logs" and drops the moved folder. Each of its
                // child folders is then merged into, or placed under, D's "logs" in turn.
                if (currFolder != null)
                {
                    cachedFolders[curr.Id] = currFolder;
                    var childSecrets = _secretParents[curr.Id].Values.ToList();
                    var childFolders = _folderParents[curr.Id].Values.ToList();
                    // The child lists were copied out above because RemoveFolderLocal drops the
                    // folder together with both of its lists.
                    RemoveFolderLocal(curr);
                    childSecrets.ForEach(_ =>
                    {
                        _.ParentFolderId = currFolder.Id;
                        _.FullPath = GetSecretFullPath(_);
                        _.FolderPath = GetSecretFolderPath(_);
                        AddSecretToParent(_);
                    });
                    childFolders.ForEach(_ =>
                    {
                        _.ParentFolderId = currFolder.Id;
                        pendingVisit.Push(_);
                    });
                }
                else
                {
                    // With no name clash, the folder keeps its Id and content, joins its new
                    // parent, and has every path below it rebuilt.
                    cachedFolders[curr.Id] = curr;
                    curr.FullPath = GetSecretFullPath(curr);
                    curr.FolderPath = GetSecretFolderPath(curr);
                    AddFolderToParent(curr);
                    UpdateSubtreePaths(curr);
                }
            }
            // Returns a copy of the folder that now holds the moved content. After a merge, that
            // is the folder that already existed.
            return _mapper.Map<SecretFolder>(cachedFolders[folderToMove.Id]);
        }

        /// <summary>
        /// The paths of everything below a moved folder follow it, as after a rename.
        /// </summary>
        private void UpdateSubtreePaths(SecretFolder folder)
        {
            var pendingVisit = new Stack<SecretFolder>();
            pendingVisit.Push(folder);
            while (pendingVisit.Count > 0)
            {
                var curr = pendingVisit.Pop();
                // The indexer is used here, so every folder in the subtree must have both child
                // lists, as AddFolderContainers ensures.
                _secretParents[curr.Id].Values.ToList().ForEach(childSecret =>
                {
                    childSecret.FullPath = GetSecretFullPath(childSecret);
                    childSecret.FolderPath = GetSecretFolderPath(childSecret);
                });
                // A child folder's paths are set before it is pushed, so its own children build on
                // the new values.
                _folderParents[curr.Id].Values.ToList().ForEach(childFolder =>
                {
                    childFolder.FullPath = GetSecretFullPath(childFolder);
                    childFolder.FolderPath = GetSecretFolderPath(childFolder);
                    pendingVisit.Push(childFolder);
                });
            }
        }

        public SecretFolder CopyFolder(SecretFolder sourceFolder, SecretFolder destinationFolder)
        {
            ValidatedRepositoryEntity(sourceFolder, nameof(sourceFolder));
            if (destinationFolder!=null)
            {
                ValidatedRepositoryEntity(destinationFolder, nameof(destinationFolder));
            }

            if (destinationFolder?.Id == sourceFolder.Id)
            {
                throw new InvalidOperationException("Parent folder and child folder are same");
            }
            if (IsParent(destinationFolder, sourceFolder))
            {
                throw new InvalidOperationException("Cannot copy folder into its own subfolders");
            }

            // Works on a copy, so the source tree is not changed. cachedFolders maps source ids to
            // the matching or newly created target folders, which lets children find their new
            // parent id.
            var folderToCopy = _mapper.Map<SecretFolder>(_folders[sourceFolder.Id]);
            folderToCopy.ParentFolderId = destinationFolder?.Id;
            var cachedFolders = new Dictionary<string, SecretFolder>();
            var pendingVisit = new Stack<SecretFolder>();
            pendingVisit.Push(folderToCopy);
            while (pendingVisit.Count > 0)
            {
                folderToCopy = pendingVisit.Pop();
                // Uses the same case-insensitive name match as MoveFolder. A folder of the same
                // name already at the destination is reused, and the copied content goes into it.
                var currParentFolders = _folderParents[GetParentId(folderToCopy)];
                var currFolder = currParentFolders.Values.FirstOrDefault((folder) => string.Compare(folder.Name, folderToCopy.Name, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0);
                // folderToCopy still carries the source folder's Id at this point, so these lists
                // are the source's children. AddFolder below creates the new folder under an id of
                // its own.
                var childSecrets = _secretParents[folderToCopy.Id].Values.ToList();
                var childFolders = _folderParents[folderToCopy.Id].Values.ToList();
                if (currFolder != null)
                {
                    cachedFolders[folderToCopy.Id] = currFolder;
                }
                else
                {
                    // AddFolder checks that the parent exists, strips credentials as configured,
                    // and returns the new folder. Children reach its Id through cachedFolders.
                    var clone = this.AddFolder(folderToCopy);
                    cachedFolders[folderToCopy.Id] = clone;
                }
                childSecrets.ForEach((_) =>
                {
                    // Favourite flags are cleared on copies, so copies never enter the favourites
                    // list.
                    _ = CloneSecret(_);
                    _.IsFavorite = false;
                    // Example: when source S holding secret x is copied into D, S maps to a new
                    // folder S' under D, and x's ParentFolderId changes from S to S'.Id before
                    // AddSecret.
                    _.ParentFolderId = cachedFolders[_.ParentFolderId].Id;
                    var clone = this.AddSecret(_);
                });
                childFolders.ForEach((_) =>
                {
                    // Child folders are copied before being pushed, so the source children never
                    // change. Their Ids stay the source ones until they reach AddFolder.
                    _ = _mapper.Map<SecretFolder>(_);
                    _.ParentFolderId = cachedFolders[_.ParentFolderId].Id;
                    _.IsFavorite = false;
                    pendingVisit.Push(_);
                });
            }
            // Returns a copy of the target that corresponds to the source folder, whether it was
            // newly created or reused.
            return _mapper.Map<SecretFolder>(cachedFolders[sourceFolder.Id]);
        }

        public Secret UpdateSecret(Secret secret)
        {
            if (string.IsNullOrEmpty(secret.SecretRepositoryId) ||
                secret.SecretRepositoryId != _localRepositoryId ||
                string.IsNullOrEmpty(secret.Name))
            {
                throw new InvalidOperationException();
            }

            if (!_appSettings.IsSavingCredentialsForLocalSecretsAllowed)
            {
                RemoveSecretLocalCredentials(secret);
            }

            // An unknown Id throws KeyNotFoundException. UpdateSecretLocal maps onto the stored
            // instance and throws if the Type differs.
            Secret existingSecret = _secrets[secret.Id];
            UpdateSecretLocal(secret, existingSecret);
            AddRemoveFavorite(existingSecret);
            // FullPath is rebuilt from the stored parent and the possibly changed name.
            existingSecret.FullPath = GetSecretFullPath(existingSecret);
            return CloneSecret(existingSecret);
        }

        public SecretRepository UpdateRepository(SecretRepository repository)
        {
            if (string.IsNullOrEmpty(repository.Id) ||
                string.IsNullOrEmpty(repository.Name))
            {
                throw new InvalidOperationException();
            }

            // An unknown Id throws KeyNotFoundException. The caller's values are mapped onto the
            // stored instance, and the Type must match.
            SecretRepository existingRepository = _repositories[repository.Id];
            UpdateRepositoryLocal(repository, existingRepository);
            if (existingRepository is SecretServerRepository secretServerRepository)
            {
                // Clearing runs on the stored instance after mapping, so turning
                // StoreCredentialsInLocalStorage off also drops any credentials already held.
                if (!secretServerRepository.StoreCredentialsInLocalStorage)
                {
                    secretServerRepository.UserName = null;
                    secretServerRepository.Password = null;
                }
            }
            return GetClonedRepository(existingRepository);
        }

        public RecentSecret AddRecentSecret(RecentSecret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            // Unlike local secrets, a recent entry may belong to any repository, but it must
            // already have an Id.
            if (string.IsNullOrEmpty(secret.SecretRepositoryId) ||
                string.IsNullOrEmpty(secret.Id) ||
                string.IsNullOrEmpty(secret.Name))
            {
                throw new InvalidOperationException();
            }

            RecentSecret cloned = null;
            // Recent entries are keyed by GetStorageKey. Adding again updates the existing entry
            // in place.
            if (!_recentSecrets.TryGetValue(secret.GetStorageKey(), out cloned))
            {
                cloned = _mapper.Map<RecentSecret>(secret);
                _recentSecrets.TryAdd(cloned.GetStorageKey(), cloned);
            }
            else
            {
                cloned = _mapper.Map(secret, cloned);
            }
            // Returns the caller's own object, not the stored copy.
            return secret;
        }

        public void DeleteRecentSecret(RecentSecret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            if (string.IsNullOrEmpty(secret.SecretRepositoryId) ||
                string.IsNullOrEmpty(secret.Id))
            {
                throw new InvalidOperationException();
            }

            // Removing a key that is not present does nothing.
            _recentSecrets.TryRemove(secret.GetStorageKey(), out _);
        }

        public IEnumerable<RecentSecret> GetRecentSecrets()
        {
            // Only the MAX_RECENT_SECRETS newest entries by ConnectedOn are returned, each as a
            // copy.
            return _mapper.Map<IEnumerable<RecentSecret>>(GetTopRecent()).ToList();
        }

        public IEnumerable<SecretRepository> GetRepositories(SecretRepositoryType secretRepositoryType)
        {
            // Evaluated lazily like GetRepositories(), so the clones are made on enumeration.
            return _repositories.Values.Where(_ => _.Type == secretRepositoryType).Select(_ => GetClonedRepository(_));
        }

        public GetRepositoriesResult GetRepositories(GetRepositoriesRequest request)
        {
            var filtered = _repositories.Values.Filter(request).ToList();
            // TotalCount counts the filtered set before paging.
            var repositories = filtered.Order(request).Skip(request.Offset).Take(request.PageSize).Select(_ => GetClonedRepository(_)).ToList();
            return new GetRepositoriesResult { TotalCount = filtered.Count, Repositories = repositories };
        }

        public void DeleteRepository(SecretRepository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (string.IsNullOrEmpty(repository.Id))
            {
                throw new InvalidOperationException();
            }

            // The stored repository is found by Id alone.
            if (!_repositories.TryRemove(repository.Id, out _))
            {
                throw new RepositoryNotExistException(repository);
            }

            // Deleting the local repository nulls the folder and secret maps rather than emptying
            // them. Calls that read those maps need a local repository to be added or loaded again
            // first.
            if (repository.Type == SecretRepositoryType.Local)
            {
                _recentSecrets.Values.Where(_ => _.SecretRepositoryId == repository.Id).ToList().ForEach(recent =>
                {
                    _recentSecrets.TryRemove(recent.GetStorageKey(), out var removed);
                });
                _localRepositoryId = null;
                _folders = null;
                _secrets = null;
                _folderParents = null;
                _secretParents = null;
                _favorites = null;
            }
            else
            {
                // For a server repository, credentials drawn from it are cleared on local entries,
                // and its recent entries are removed.
                DeleteRecentCachedSecrets(repository.Id);
            }
        }

        public IEnumerable<SecretRepositoryEntity> GetFavorites()
        {
            // Lazy like GetRepositories(). MapIfExists throws NotSupportedException for anything
            // that is neither a folder nor a secret.
            return _favorites.Values.Select(_ => MapIfExists(_));
        }

        #region PRIVATE

        #region INIT

        private Content CreateContent(string localRepositoryName, UserSettings userSettings)
        {
            var content = new Content()
            {
                UserSettings = userSettings,
                RecentSecrets = new List<RecentSecret>(),
                Repositories = new List<SecretRepository>(),
                OsType = OsType,
                Version = Constants.Version
            };

            // With a null or empty name, the content has no repositories and no LocalRepository,
            // so loading it leaves _localRepositoryId null.
            if (!string.IsNullOrEmpty(localRepositoryName))
            {
                // The same new id goes to the repository entry and to the LocalSecretRepository
                // that holds its folders and secrets. Load links the two through that shared id.
                var localRepoId = CreateId();
                content.Repositories = new List<SecretRepository>()
                {
                    new LocalRepository
                    {
                        Name = localRepositoryName,
                        Id = localRepoId,
                        IsAutoload = true
                    }
                };

                content.LocalRepository = new LocalSecretRepository { Id = localRepoId };
            }

            return content;
        }

        /// <summary>
        /// Data from older versions is upgraded before anything is indexed, so the maps are filled
        /// from the upgraded shapes. If anything was upgraded, the result is written back at once.
        /// </summary>
        private void Load(Content content)
        {
            bool isConversion;

            // UpdateContent changes content in place.
            UpdateContent(content, out isConversion);

            _localRepositoryId = content.LocalRepository?.Id;
            _userSettings = content.UserSettings;
            // Repositories are indexed first, and AddRepositoryLocal gives each one, server
            // repositories included, an entry in both parent indexes.
            content.Repositories.ForEach(_ => this.AddRepositoryLocal(_));
            // Recent entries are stored as the loaded instances. When several share a storage key,
            // TryAdd keeps the first.
            content.RecentSecrets?.ForEach(_ =>
            {
                RecentSecret cloned = _;
                _recentSecrets.TryAdd(cloned.GetStorageKey(), cloned);
            });
            if (content.LocalRepository != null)
            {
                // The order of folders and secrets does not matter here. The add helpers create a
                // missing parent list on demand, and paths are taken from the file rather than
                // recomputed.
                content.LocalRepository.Folders?.ForEach(_ => this.AddFolderLocal(_));
                content.LocalRepository.Secrets?.ForEach(_ => this.AddSecretLocal(_));
            }

            if (isConversion)
            {
                // Save runs in the background, so Load() sets IsLoaded without waiting for the
                // rewritten file.
                _logger.Warn("Initial Local storage version {0} running on {1} {2}", content.Version, Constants.Version, content.OsType, OsType);
                Save();
                _logger.Warn("SAVE Local storage version {0} running on {1} {2}", content.Version, Constants.Version, content.OsType, OsType);
            }
        }

        /// <summary>
        /// Each block lists every older version it applies to, so data from the oldest version
        /// passes through all later steps in turn. When a new step is added, every earlier version
        /// string must be added to its condition as well.
        /// </summary>
        private void UpdateContent(Content content, out bool updated)
        {
            updated = false;

            // In this version the user name and password sat on the secret itself. They are moved
            // into embedded credentials and cleared. Any secret type other than RDP or SSH stops
            // the load.
            if (content.Version == "1.2.0.0")
            {
                // Example: an RDP secret with UserName "u" and Password "p" ends up with
                // EmbededCredentials holding "u" and "p", and both fields on the secret are null.
                updated = true;
                content.LocalRepository.Secrets.ForEach(_ =>
                {
                    switch (_.Type)
                    {
                        case SecretType.RDP:
                            var rdp = _ as RdpSecret;
                            _.Credentials = new EmbededCredentials { UserName = rdp.UserName, Password = rdp.Password };
                            rdp.UserName = null;
                            rdp.Password = null;
                            break;
                        case SecretType.SSH:
                            var ssh = _ as SshSecret;
                            _.Credentials = new EmbededCredentials { UserName = ssh.UserName, Password = ssh.Password };
                            ssh.UserName = null;
                            ssh.Password = null;
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                });
            }

            // Server repositories from these versions are given passphrase authentication.
            if (content.Version == "1.2.0.0" || content.Version == "1.3.0.0")
            {
                updated = true;
                content.Repositories.ForEach(_ =>
                {
                    if (_ is SecretServerRepository secretServerRepository)
                    {
                        secretServerRepository.AuthType = SecretServerAuthType.Passphrase;
                    }
                });
            }

            // Server repositories from these versions are given settings that allow local
            // connections and the saving of server credentials.
            if (content.Version == "1.2.0.0" || content.Version == "1.3.0.0" || content.Version == "1.3.10.0")
            {
                updated = true;
                content.Repositories.ForEach(_ =>
                {
                    if (_ is SecretServerRepository secretServerRepository)
                    {
                        secretServerRepository.ConnectionManagerSettings = new ConnectionManagerSettings
                        {
                            AllowLocalConnections = true,
                            AllowSavingSecretServerCredentials = true
                        };
                    }
                });
            }

            // These steps dereference LocalRepository without a null check, so data from these
            // versions is expected to always carry a local repository.
            if (content.Version == "1.2.0.0" || content.Version == "1.3.0.0" || content.Version == "1.3.10.0" || content.Version == "1.3.9.0" || content.Version == "1.4.0.0")
            {
                // Only server credentials on local secrets and folders get the template-name copy.
                // OfType skips every other credential kind.
                content.LocalRepository.Secrets.Select(_ => _.Credentials).OfType<SecretServerCredentials>().ToList().ForEach(_ =>
                {
                    AdjustSecretServerCredentials(_);
                });
                content.LocalRepository.Folders.Select(_ => _.Credentials).OfType<SecretServerCredentials>().ToList().ForEach(_ =>
                {
                    AdjustSecretServerCredentials(_);
                });
                updated = true;
            }

            if (content.Version == "1.2.0.0" || content.Version == "1.3.0.0" || content.Version == "1.3.10.0" || content.Version == "1.3.9.0" || content.Version == "1.4.0.0" || content.Version == "1.4.0.6")
            {
                // Missing settings are replaced by the app's default settings. A missing terminal
                // colour set is taken from the defaults.
                if (content.UserSettings == null)
                {
                    content.UserSettings = _appSettings.DefaultUserSettings;
                }

                SshSecret sshSettings = content.UserSettings.SshSettings;
                if (sshSettings.TerminalColors == null)
                {
                    sshSettings.TerminalColors = _appSettings.DefaultUserSettings.SshSettings.TerminalColors;
                }

                updated = true;
            }

            // The OS-specific reset below runs only for data already at a current version.
            // Upgraded data keeps its SSH font and character settings even when it was written on
            // another OS.
            if (content.Version == "1.2.0.0" ||
               content.Version == "1.3.0.0" ||
               content.Version == "1.3.10.0" ||
               content.Version == "1.3.9.0" ||
               content.Version == "1.4.0.0" ||
               content.Version == "1.4.0.6" ||
               content.Version == "1.5.4.0")
            {
                // Because every older version is listed here, upgraded data never reaches the else
                // branch below.
                updated = true;
            }
            else if (content.OsType != OsType && content.LocalRepository != null)
            {
                // On a change of OS the user settings are replaced with defaults, and SSH font,
                // size and character set are reset to those defaults.
                content.UserSettings = _appSettings.DefaultUserSettings;
                var sshSettings = content.UserSettings.SshSettings;
                content.LocalRepository.Secrets.ForEach(_ =>
                {
                    if (_.Type == SecretType.SSH)
                    {
                        var ssh = _ as SshSecret;
                        ssh.CharacterSet = sshSettings.CharacterSet;
                        ssh.Font = sshSettings.Font;
                        ssh.FontSize = sshSettings.FontSize;
                    }
                });
                updated = true;
            }
        }

        private OsType OsType
        {
            get
            {
                // Stamped into saved content and compared against the stored value on load.
                return this._appSettings.IsMacApp ? OsType.Mac : OsType.Windows;
            }
        }

        #endregion

        #region GET AND UPDATE CREDENTIALS FOR SECRET SERVERR
        /// <summary>
        /// Copies the old misspelled template-name property into the new one. Null credentials are
        /// skipped.
        /// </summary>
        private void AdjustSecretServerCredentials(SecretServerCredentials item)
        {
            if (item != null)
            {
                item.SecretTemplateName = item.SecretTempleteName;
            }
        }
        #endregion


        #region SAVE

        /// <summary>
        /// Repositories pass through CreateResultRepository, so unlocking state and credentials
        /// that are not meant to be stored never reach the file. Recent secrets are cut to the
        /// newest MAX_RECENT_SECRETS.
        /// </summary>
        private Content SerializeContent()
        {
            // Repositories are copies from CreateResultRepository. User settings, folders and
            // secrets are the stored instances, placed into new lists.
            var content = new Content
            {
                UserSettings = this._userSettings,
                Repositories = _repositories.Values.Select(_ => CreateResultRepository(_)).ToList(),
                RecentSecrets = GetTopRecent().ToList(),
                OsType = OsType,
                Version = Constants.Version
            };
            // With no local repository, LocalRepository stays null and only repositories, settings
            // and recent secrets are written. This also keeps the maps that DeleteRepository
            // nulled from being read.
            if (!string.IsNullOrEmpty(_localRepositoryId))
            {
                content.LocalRepository = new LocalSecretRepository()
                {
                    Id = _localRepositoryId,
                    Folders = new List<SecretFolder>(_folders.Values),
                    Secrets = new List<Secret>(_secrets.Values)
                };
            }
            return content;
        }
        #endregion       

        #region FAVORITE MANAGEMENT

        private void AddFavorite(SecretRepositoryEntity entity)
        {
            // Overwrites by Id, so adding twice leaves one entry that points at the latest
            // instance.
            this._favorites[entity.Id] = entity;
        }

        private void RemoveFavorite(SecretRepositoryEntity entity)
        {
            // An id that is not present is ignored.
            var res = _favorites.TryRemove(entity.Id, out var _);
        }

        private void AddRemoveFavorite(SecretRepositoryEntity entity)
        {
            // Brings _favorites in line with the entity's IsFavorite flag. Updates and moves call
            // this after the flag may have changed.
            if (entity.IsFavorite)
            {
                this.AddFavorite(entity);
            }
            else
            {
                this.RemoveFavorite(entity);
            }
        }

        #endregion

        #region FOLDER OPS

        private void AddFolderLocal(SecretFolder entity)
        {
            // Called only while loading. The folder is stored as given, without a copy, and unlike
            // AddFolder its favourite flag is applied.
            AddFolderContainers(entity);
            _folders[entity.Id] = entity;
            AddFolderToParent(entity);
            if (entity.IsFavorite)
            {
                AddFavorite(entity);
            }
        }

        private void AddFolderContainers(SecretFolder entity)
        {
            // Lists are created only when absent, so a list already made for this id by a child
            // that loaded first is kept.
            if (!this._folderParents.ContainsKey(entity.Id))
            {
                this._folderParents[entity.Id] = new ConcurrentDictionary<string, SecretFolder>();
            }
            if (!_secretParents.ContainsKey(entity.Id))
            {
                _secretParents[entity.Id] = new ConcurrentDictionary<string, Secret>();
            }
        }

        private void AddFolderContainers(SecretRepository entity)
        {
            // Does the same for a repository id, giving each repository's root its own child
            // lists.
            if (!this._folderParents.ContainsKey(entity.Id))
            {
                this._folderParents[entity.Id] = new ConcurrentDictionary<string, SecretFolder>();
            }
            if (!_secretParents.ContainsKey(entity.Id))
            {
                _secretParents[entity.Id] = new ConcurrentDictionary<string, Secret>();
            }
        }

        private void AddRepositoryLocal(SecretRepository entity)
        {
            AddFolderContainers(entity);
            _repositories[entity.Id] = entity;
        }

        private void AddFolderToParent(SecretFolder folder)
        {
            ConcurrentDictionary<string, SecretFolder> parent = null;
            // Root folders are filed under _localRepositoryId. Setting an existing key overwrites
            // it, so re-adding a folder replaces its entry.
            var parentKey = folder.ParentFolderId ?? this._localRepositoryId;
            if (!_folderParents.TryGetValue(parentKey, out parent))
            {
                if (!_folderParents.TryGetValue(parentKey, out parent))
                    _folderParents[parentKey] = parent = new ConcurrentDictionary<string, SecretFolder>();
            }
            parent[folder.Id] = folder;
        }

        private void RemoveFolderFromParent(SecretFolder entity)
        {
            // The list is read with the indexer, so the parent must already have one. GetParentId
            // falls back to SecretRepositoryId.
            var parent = GetParentId(entity);
            var folders = _folderParents[parent];
            var res = folders.TryRemove(entity.Id, out var _);
        }

        private void RemoveFolderLocal(SecretFolder entity)
        {
            // Drops only the folder and its two child lists. The children themselves stay in
            // _folders and _secrets so that MoveFolder can re-parent them.
            _folders.TryRemove(entity.Id, out _);
            _secretParents.TryRemove(entity.Id, out _);
            _folderParents.TryRemove(entity.Id, out _);
        }

        #endregion

        #region GET

        private SecretRepositoryEntity MapIfExists(SecretRepositoryEntity entity)
        {
            // Returns a copy of a folder or secret. Any other entity type throws
            // NotSupportedException.
            if (entity is SecretFolder folder)
            {
                return _mapper.Map<SecretFolder>(folder);
            }
            else if (entity is Secret secret)
            {
                return this.CloneSecret(secret);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Clone used for persistence. Unlocking state is never saved, and server credentials are
        /// dropped unless storing them was chosen.
        /// </summary>
        private SecretRepository CreateResultRepository(SecretRepository repository)
        {
            var result = GetClonedRepository(repository);
            result.IsUnlocking = false;
            if (result is SecretServerRepository secretServerRepository)
            {
                if (!secretServerRepository.StoreCredentialsInLocalStorage)
                {
                    secretServerRepository.Password = null;
                    secretServerRepository.UserName = null;
                }
            }
            return result;
        }

        private SecretRepository GetClonedRepository(SecretRepository repository)
        {
            SecretRepository result = null;

            // The map is chosen by Type and the argument is cast to match. Any Type other than
            // Local or SecretServer throws.
            switch (repository.Type)
            {
                case SecretRepositoryType.Local:
                    result = this._mapper.Map<LocalRepository>(repository as LocalRepository);
                    break;
                case SecretRepositoryType.SecretServer:
                    result = this._mapper.Map<SecretServerRepository>(repository as SecretServerRepository);
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return result;
        }

        private void UpdateRepositoryLocal(SecretRepository repository, SecretRepository existingRepository)
        {
            // Both the type check and the switch throw before mapping, so a mismatch leaves the
            // stored instance unchanged.
            if (repository.Type != existingRepository.Type)
                throw new InvalidOperationException();

            SecretRepository result = null;

            switch (repository.Type)
            {
                case SecretRepositoryType.Local:
                    result = this._mapper.Map(repository as LocalRepository, existingRepository as LocalRepository);

                    break;
                case SecretRepositoryType.SecretServer:
                    result = this._mapper.Map(repository as SecretServerRepository, existingRepository as SecretServerRepository);

                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        private Secret CloneSecret(Secret secret)
        {
            Secret result = null;

            // Copies through the same-type map chosen by Type. Only RDP and SSH are supported.
            switch (secret.Type)
            {
                case SecretType.RDP:
                    result = _mapper.Map<RdpSecret>(secret as RdpSecret);
                    break;
                case SecretType.SSH:
                    result = _mapper.Map<SshSecret>(secret as SshSecret);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return result;
        }

        private Secret UpdateSecretLocal(Secret secret, Secret existingSecret)
        {
            // Like UpdateRepositoryLocal, a type mismatch throws before anything is written onto
            // the stored secret.
            if (secret.Type != existingSecret.Type)
                throw new InvalidOperationException();

            Secret result = null;

            switch (secret.Type)
            {
                case SecretType.RDP:
                    result = this._mapper.Map(secret as RdpSecret, existingSecret as RdpSecret);
                    break;
                case SecretType.SSH:
                    result = this._mapper.Map(secret as SshSecret, existingSecret as SshSecret);
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return result;
        }

        private IEnumerable<RecentSecret> GetTopRecent()
        {
            // Newest first by ConnectedOn. Example: with 20 entries, the 5 oldest are left out of
            // the results and out of the saved file.
            var cloned = _recentSecrets.Values.OrderByDescending(mem => mem.ConnectedOn).Take(MAX_RECENT_SECRETS).ToList();

            return cloned;
        }

        #endregion

        #region DELETE
        private void DeleteRecentCachedSecrets(string repoId)
        {
            // Credentials are cleared on the stored instances in place and reach the file on the
            // next Save. The concatenated sequence is lazy and is read while the loop runs.
            IEnumerable<SecretRepositoryEntity> entities = this._secrets.Values.Where(_ => _.IsCredentialsFromSecretServer(repoId)).Select(_ => (SecretRepositoryEntity)_);
            entities = entities.Concat(this._folders.Values.Where(_ => _.IsCredentialsFromSecretServer(repoId)).Select(_ => (SecretRepositoryEntity)_));
            entities = entities.Concat(this._recentSecrets.Values.Where(_ => _.IsCredentialsFromSecretServer(repoId)).Select(_ => (SecretRepositoryEntity)_));
            foreach (var entity in entities)
            {
                entity.Credentials = null;
            }

            // ToList materializes the matches before any entry is removed by its storage key.
            this._recentSecrets.Values.Where(_ => _.SecretRepositoryId == repoId).ToList().ForEach(_ =>
            {
                var result = this._recentSecrets.TryRemove(_.GetStorageKey(), out var removed);
            });
        }

        #endregion

        #region VALIDATE

        private void ValidatedRepositoryEntity(Secret entity, string exceptionMessage)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(exceptionMessage);
            }
            // Checks only that the secret is non-null and belongs to the current local repository.
            // It does not check that the secret is stored.
            if (string.IsNullOrEmpty(entity.SecretRepositoryId) || entity.SecretRepositoryId != _localRepositoryId)
            {
                throw new InvalidOperationException();
            }
        }

        private void ValidatedRepositoryEntity(SecretFolder entity, string exceptionMessage)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(exceptionMessage);
            }
            if (string.IsNullOrEmpty(entity.SecretRepositoryId) || entity.SecretRepositoryId != _localRepositoryId)
            {
                throw new InvalidOperationException();
            }
            // Folders are also required to exist in _folders.
            if (!_folders.ContainsKey(entity.Id))
            {
                throw new FolderNotExistException(entity);
            }
        }

        #endregion

        #region ADD

        private void AddSecretLocal(Secret entity)
        {
            this._secrets[entity.Id] = entity;
            AddSecretToParent(entity);
            if (entity.IsFavorite)
            {
                AddFavorite(entity);
            }
        }

        private void AddSecretToParent(Secret secret)
        {
            ConcurrentDictionary<string, Secret> parent = null;
            // Root secrets are filed under _localRepositoryId, and a missing parent list is
            // created on demand.
            var parentKey = secret.ParentFolderId ?? this._localRepositoryId;
            if (!_secretParents.TryGetValue(parentKey, out parent))
            {
                if (!_secretParents.TryGetValue(parentKey, out parent))
                    _secretParents[parentKey] = parent = new ConcurrentDictionary<string, Secret>();
            }
            parent[secret.Id] = secret;
        }

        private static string CreateId()
        {
            // Each call returns a new GUID in its default string form.
            return Guid.NewGuid().ToString();
        }

        #endregion

        #region MOVES

        private string GetParentId(SecretFolder folder)
        {
            // Falls back to SecretRepositoryId, while the add helpers fall back to
            // _localRepositoryId.
            return folder.ParentFolderId ?? folder.SecretRepositoryId;
        }
        #endregion

        #region SYNC PATH
        /// <summary>
        /// Root-level entries are prefixed with the repository name and nested ones with the
        /// parent's full path, joined with a backslash. The parent's FullPath must already be up to
        /// date.
        /// </summary>
        private string GetSecretFullPath(SecretRepositoryEntity secret)
        {
            var sb = new System.Text.StringBuilder();
            // Example: a root secret "web" in repository "Repo" gets "Repo\web". A null name or
            // FullPath counts as empty, so a parent whose FullPath is null gives "\web".
            sb.Append((secret.ParentFolderId == null) ? this._repositories[secret.SecretRepositoryId].Name ?? "" : (this._folders[secret.ParentFolderId].FullPath ?? ""));
            sb.Append(@"\");
            sb.Append(secret.Name);
            return sb.ToString();
        }

        private string GetSecretFolderPath(SecretRepositoryEntity secret)
        {
            // The same prefix GetSecretFullPath builds, without the trailing backslash and name.
            return (secret.ParentFolderId == null) ? this._repositories[secret.SecretRepositoryId].Name ?? "" : (this._folders[secret.ParentFolderId].FullPath ?? "");
        }
        #endregion

        #region OPS
        /// <summary>
        /// Clears the embedded user name and password in place. SSH secrets also lose their
        /// passphrase and private key file.
        /// </summary>
        private void RemoveSecretLocalCredentials(Secret secret)
        {
            var emCreds = secret.Credentials as EmbededCredentials;
            if (emCreds != null)
            {
                emCreds.UserName = null;
                emCreds.Password = null;

            }

            switch (secret.Type) {
                case SecretType.SSH:
                    var ssh = secret as SshSecret;
                    ssh.Passphrase = null;
                    ssh.PrivateKeyFile = null;
                    break;
                default:
                    break;       
            }
        }
        private void RemoveFolderLocalCredentials(SecretFolder folder)
        {
            // Only embedded credentials are cleared. Any other credential kind is left as it is.
            var emCreds = folder.Credentials as EmbededCredentials;
            if (emCreds != null)
            {
                emCreds.UserName = null;
                emCreds.Password = null;
            }

        }
        #endregion

        private GetEntitiesResult GetEntitiesScrollTo(GetEntitiesRequest request)
        {
            int folderCount = 0;
            int secretCount = 0;
            // Folders are the direct children of request.Folder, or of the root when it is null.
            // Secrets are those directly in request.Folder, or every stored secret when it is
            // null.
            if (request.ReturnSecretsOnly)
            {
                List<Secret> allSecrets = GetAllSecrets(request, out secretCount);
                return new GetEntitiesResult { TotalCount = secretCount, Entities = allSecrets.ToList<SecretRepositoryEntity>() };
            }
            else
            {
                List<SecretRepositoryEntity> result = GetFoldersScrollTo(request, out bool found, out folderCount).ToList<SecretRepositoryEntity>();
                // When the target is not a folder, every filtered folder was returned, and the
                // secrets up to one page past the target follow them.
                if (!found)
                {
                    result.AddRange(GetAllSecrets(request, out secretCount));
                }
                else
                {
                    // When the target is a folder, secrets from the start are added only if fewer
                    // than PageSize entries came back.
                    if (result.Count < request.PageSize)
                    {
                        result.AddRange(GetSecrets(request, 0, request.PageSize - result.Count, out secretCount));
                    }
                }
                return new GetEntitiesResult { TotalCount = folderCount + secretCount, Entities = result };
            }
        }

        /// <summary>
        /// A null parent means the local repository root.
        /// </summary>
        private string ParentIdOf(SecretFolder parent) => parent != null ? parent.Id : this._localRepositoryId;

        /// <summary>
        /// total counts every filtered folder. Only those at positions Offset to Offset+PageSize
        /// are returned.
        /// </summary>
        private IEnumerable<SecretFolder> GetFolders(GetEntitiesRequest req, out int skipped, out int total)
        {
            total = skipped = 0;
            var folders = new List<SecretFolder>();
            if (req.ReturnSecretsOnly)
                return folders;

            IEnumerable<SecretFolder> all = folders;
            // Every folder below req.Folder is gathered. Skip(1) drops the starting entry that
            // GetAllFolders puts first, which is null when the walk starts at the root.
            if (req.IncludeSubfolders)
            {
                GetAllFolders(req.Folder, folders);
                all = folders.Skip(1);
            }
            else if (this._folderParents.TryGetValue(ParentIdOf(req.Folder), out ConcurrentDictionary<string, SecretFolder> childFolders))
            {
                all = childFolders.Values;
            }

            all = all.Filter(req);
            total = all.Count();
            // Example: with 25 matching folders, Offset 10 and PageSize 20, Take keeps all 25,
            // skipped is 25, and folders 10 to 24 are returned.
            all = all.Order(req).Take(req.Offset + req.PageSize);
            skipped = all.Count();
            IEnumerable<SecretFolder> loaded = all.Skip(req.Offset);
            return _mapper.Map<IEnumerable<SecretFolder>>(loaded).ToList();
        }

        private List<Secret> GetSecrets(GetEntitiesRequest req, int offset, int take, out int totalSecretsCount)
        {
            totalSecretsCount = 0;
            var secrets = new List<Secret>();
            // all starts as the same list that the folder branches fill, so the filtering below
            // sees what they add.
            IEnumerable<Secret> all = secrets;
            // With a folder and IncludeSubfolders, the secrets of that folder and of every folder
            // below it are gathered. With a folder alone, only its direct secrets are used. With
            // no folder, every stored secret is used whatever IncludeSubfolders says.
            if (req.Folder != null)
            {
                if (req.IncludeSubfolders)
                {
                    var folders = new List<SecretFolder>();
                    GetAllFolders(req.Folder, folders);
                    foreach (var item in folders)
                    {
                        if (this._secretParents.TryGetValue(item.Id, out ConcurrentDictionary<string, Secret> childSecrets))
                        {
                            secrets.AddRange(childSecrets.Values);
                        }
                    }
                }
                else if (!this._secretParents.TryGetValue(req.Folder.Id, out ConcurrentDictionary<string, Secret> childSecrets))
                {
                    return secrets;
                }
                else
                {
                    secrets.AddRange(childSecrets.Values);
                }

            }
            else
            {
                all = this._secrets.Values;
            }

            all = all.Filter(req);
            // The total is counted before Skip and Take.
            totalSecretsCount = all.Count();
            all = all.Order(req).Skip(offset).Take(take);

            return all.Select(_ => this.CloneSecret(_)).ToList();
        }

        /// <summary>
        /// The result includes the starting folder itself.
        /// </summary>
        private void GetAllFolders(SecretFolder folder, List<SecretFolder> all)
        {
            all.Add(folder);
            // ParentIdOf returns the folder's own id, or the root id for null, so the walk
            // descends into children. The recursion is as deep as the tree.
            if (this._folderParents.TryGetValue(ParentIdOf(folder), out ConcurrentDictionary<string, SecretFolder> childFolders))
            {
                foreach (var item in childFolders.Values)
                {
                    GetAllFolders(item, all);
                }
            }
        }

        /// <summary>
        /// Returns the sorted folders from the start through the target and up to PageSize more
        /// after it. found stays false when the target is not a folder, which makes the caller
        /// append all secrets.
        /// </summary>
        private List<SecretFolder> GetFoldersScrollTo(GetEntitiesRequest req, out bool found, out int total)
        {
            found = false;
            total = 0;
            if (req.ReturnSecretsOnly || !this._folderParents.TryGetValue(ParentIdOf(req.Folder), out ConcurrentDictionary<string, SecretFolder> childFolders))
            {
                return new List<SecretFolder>();
            }

            var loaded = new List<SecretFolder>();
            var all = childFolders.Values.Filter(req).ToList();
            total = all.Count();
            var skipped = 0;
            // Example: with PageSize 2 and sorted folders A, B, T, C, D, E and target T, the
            // result is A, B, T, C, D. The break comes after D, the third entry counted from T, so
            // E is left out.
            foreach (var item in all.Order(req))
            {
                loaded.Add(_mapper.Map<SecretFolder>(item));
                if (item.Id == req.ScrollToEntity.Id)
                {
                    found = true;
                }
                // skipped counts entries from the target onwards, including the target, so the
                // break comes after PageSize+1 entries.
                if (found && ++skipped > req.PageSize)
                {
                    break;
                }
            }
            return loaded;
        }

        private List<Secret> GetAllSecrets(GetEntitiesRequest req, out int total)
        {
            total = 0;
            ConcurrentDictionary<string, Secret> folderSecrets = null;
            if (req.Folder != null)
            {
                if (!this._secretParents.TryGetValue(req.Folder.Id, out folderSecrets))
                {
                    return new List<Secret>();
                }
            }
            else
            {
                folderSecrets = this._secrets;
            }
            var found = false;
            var all = folderSecrets.Values.ToList<Secret>().Filter(req);
            total = all.Count();
            IEnumerable<Secret> loaded = Enumerable.Empty<Secret>();
            var skipped = 0;
            all = all.Order(req);
            foreach (var item in all)
            {
                // Each clone is made as it is appended. If the target is never found, every
                // filtered secret is returned.
                loaded = loaded.Append(this.CloneSecret(item));
                if (item.Id == req.ScrollToEntity.Id)
                {
                    found = true;
                }
                if (found && ++skipped > req.PageSize)
                {
                    break;
                }
            }
            return loaded.ToList();
        }

        #endregion
    }
}
