/*
 * Adapts the loaded ILocalStorage to the repository adapter interface. Reads are wrapped in
 * completed tasks, and each change calls the matching ILocalStorage method and then Save. The
 * multi-item methods save once after the whole batch rather than once per item. ListEntities walks
 * the folder tree for the search and bulk-delete methods, and SetFavorite updates the stored copy
 * found by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.LocalStorage;

namespace App.LocalStorage
{
    /// <summary>
    /// The repository adapter of the local repository (registered under the name "Local"): reads and
    /// changes the folders and secrets of the loaded local storage, and saves after each change.
    /// </summary>
    internal class LocalStorage : ISecretRepositoryAdapter
    {
        /// <summary>
        /// Every call is delegated here. This class keeps no folders or secrets of its own.
        /// </summary>
        private readonly ILocalStorage _localStorage;
        private SecretRepository _repository;

        public LocalStorage(ILocalStorage localStorage)
        {
            _localStorage = localStorage;
        }

        public Task Connect(SecretRepository repository)
        {
            // Connecting before the store is loaded throws, so a repository cannot be attached to
            // an empty store.
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            _repository = repository;
            return Task.CompletedTask;
        }

        public Task<SecretFolder> CreateFolder(SecretFolder folderToCreate)
        {
            // The folder returned is the one AddFolder hands back, which may differ from
            // folderToCreate.
            var folder = _localStorage.AddFolder(folderToCreate);
            _localStorage.Save();
            return Task.FromResult(folder);
        }

        public Task<Secret> CreateSecret(Secret secret)
        {
            var created = _localStorage.AddSecret(secret);
            _localStorage.Save();
            return Task.FromResult(created);
        }

        public Task DeleteFolder(SecretFolder folder)
        {
            _localStorage.DeleteFolder(folder);
            _localStorage.Save();
            return Task.CompletedTask;
        }

        public Task DeleteSecret(Secret secret)
        {
            _localStorage.DeleteSecret(secret);
            _localStorage.Save();
            return Task.CompletedTask;
        }

        public Task<IEnumerable<SecretFolder>> GetChildFolders(SecretFolder folder)
        {
            return Task.FromResult(_localStorage.GetChildFolders(folder));
        }

        public Task<IEnumerable<SecretFolder>> GetChildFolders()
        {
            // Null stands for the repository root, the same convention ListEntities uses for a
            // whole-repository search.
            return GetChildFolders(null);
        }

        public Task<IEnumerable<Secret>> GetChildSecrets(SecretFolder folder)
        {
            return Task.FromResult(_localStorage.GetChildSecrets(folder));
        }

        public Task<IEnumerable<Secret>> GetChildSecrets()
        {
            return GetChildSecrets(null);
        }

        public Task<SecretFolder> GetFolder(string id)
        {
            return Task.FromResult(_localStorage.GetFolder(id));
        }

        public Task<IEnumerable<SecretFolder>> GetFolders()
        {
            return Task.FromResult(_localStorage.GetFolders());
        }

        public Task<Secret> GetSecret(string id)
        {
            return Task.FromResult(_localStorage.GetSecret(id));
        }

        public Task<SecretFolder> UpdateFolder(SecretFolder folder)
        {
            var updated = _localStorage.UpdateFolder(folder);
            _localStorage.Save();
            return Task.FromResult(updated);
        }

        public Task<Secret> UpdateSecret(Secret secret)
        {
            var updated = _localStorage.UpdateSecret(secret);
            _localStorage.Save();
            return Task.FromResult(updated);
        }

        public Task<Secret> MoveSecret(SecretFolder destinationFolder, Secret secret)
        {
            var moved = _localStorage.MoveSecret(secret, destinationFolder);
            _localStorage.Save();
            return Task.FromResult(moved);
        }

        public Task<SecretFolder> MoveFolder(SecretFolder destinationFolder, SecretFolder folder)
        {
            var moved = _localStorage.MoveFolder(folder, destinationFolder);
            _localStorage.Save();
            return Task.FromResult(moved);
        }

        // The local storage keeps everything in memory, so there is no cache to refresh.
        public Task RefreshFoldersCache() => Task.CompletedTask;

        public Task RefreshFavoritesCache() => Task.CompletedTask;

        public Task RefreshSharedSecretsCache() => Task.CompletedTask;

        public Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
        {
            return Task.FromResult(_localStorage.GetEntities(request));
        }

        public Task<IEnumerable<SecretRepositoryEntity>> GetFavorites()
        {
            // ToList takes a snapshot of the favorites at call time, instead of returning a lazy
            // query over the store.
            return Task.FromResult<IEnumerable<SecretRepositoryEntity>>(_localStorage.GetFavorites().ToList());
        }

        public Task<SecretRepositoryEntity> FavoriteEntity(SecretRepositoryEntity entity, bool isFavorite)
        {
            var result = SetFavorite(entity, isFavorite);
            _localStorage.Save();
            return Task.FromResult(result);
        }

        public Task<Secret> CopySecret(SecretFolder destinationFolder, Secret secret)
        {
            var copy = _localStorage.CopySecret(secret, destinationFolder);
            _localStorage.Save();
            return Task.FromResult(copy);
        }

        public Task<SecretFolder> CopyFolder(SecretFolder destinationFolder, SecretFolder folder)
        {
            var copy = _localStorage.CopyFolder(folder, destinationFolder);
            _localStorage.Save();
            return Task.FromResult(copy);
        }

        /// <summary>
        /// Secrets go first; a folder whose parent folder is also deleted goes with that parent.
        /// </summary>
        public Task DeleteItems(IEnumerable<SecretRepositoryEntity> items)
        {
            // Materialized once because the folder predicate below enumerates the folder list
            // again for every folder.
            var list = items.ToList();
            var folders = list.OfType<SecretFolder>().ToList();
            // Secrets are deleted first, including any that sit inside folders that are also being
            // deleted.
            foreach (var secret in list.OfType<Secret>())
            {
                _localStorage.DeleteSecret(secret);
            }

            // A folder is skipped when another selected folder is its parent, and comparing Ids
            // keeps a folder from matching itself. For example, selecting A and A's child B
            // deletes only A, so B is not deleted a second time.
            foreach (var folder in folders.Where(f => !folders.Any(other => other.Id != f.Id && _localStorage.IsParent(f, other))))
            {
                _localStorage.DeleteFolder(folder);
            }

            // A single save covers the whole batch. If a delete throws, this save is never
            // reached.
            _localStorage.Save();
            return Task.CompletedTask;
        }

        public Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            var result = new List<SecretRepositoryEntity>();
            foreach (var item in items)
            {
                // Items that are neither a folder nor a secret are passed over and do not appear
                // in the result.
                if (item is SecretFolder folder)
                {
                    result.Add(_localStorage.MoveFolder(folder, destinationFolder));
                }
                else if (item is Secret secret)
                {
                    result.Add(_localStorage.MoveSecret(secret, destinationFolder));
                }
            }

            // One save after all moves. Each result is what MoveFolder or MoveSecret returns, in
            // input order.
            _localStorage.Save();
            return Task.FromResult<IEnumerable<SecretRepositoryEntity>>(result);
        }

        public Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            var result = new List<SecretRepositoryEntity>();
            foreach (var item in items)
            {
                if (item is SecretFolder folder)
                {
                    result.Add(_localStorage.CopyFolder(folder, destinationFolder));
                }
                else if (item is Secret secret)
                {
                    result.Add(_localStorage.CopySecret(secret, destinationFolder));
                }
            }

            // Saved once after every copy has been made, as in MoveItems.
            _localStorage.Save();
            return Task.FromResult<IEnumerable<SecretRepositoryEntity>>(result);
        }

        public Task<IEnumerable<SecretRepositoryEntity>> FavoriteEntities(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite)
        {
            // ToList forces SetFavorite to run for every entity before Save. A lazy Select would
            // let Save run before any change was made.
            var result = entities.Select(entity => SetFavorite(entity, isFavorite)).ToList();
            _localStorage.Save();
            return Task.FromResult<IEnumerable<SecretRepositoryEntity>>(result);
        }

        // Only secrets-server repositories share secrets.
        public Task<IEnumerable<SecretRepositoryEntity>> GetSharedSecrets()
        {
            return Task.FromResult<IEnumerable<SecretRepositoryEntity>>(new List<SecretRepositoryEntity>());
        }

        public Task<List<SecretRepositoryEntityConnectionType>> GetEntitiesConnectionTypes()
        {
            // Always these two types, in a new list on every call.
            return Task.FromResult(new List<SecretRepositoryEntityConnectionType>
            {
                new SecretRepositoryEntityConnectionType { Name = "RDP" },
                new SecretRepositoryEntityConnectionType { Name = "SSH" }
            });
        }

        public Task<IEnumerable<SecretRepositoryEntity>> SearchEntities(SecretFolder parentFolder, SecretFolder folder, IEnumerable<string> filters)
        {
            // The folder argument wins, and parentFolder is searched only when folder is null.
            // When both are null, the whole repository is searched.
            return Task.FromResult(ListEntities(folder ?? parentFolder, filters));
        }

        public Task<IEnumerable<SecretRepositoryEntity>> SearchEntitiesAsync(SecretFolder parentFolder, SecretFolder folder, IEnumerable<string> filters)
        {
            // Nothing runs asynchronously here; the task returned is already completed.
            return SearchEntities(parentFolder, folder, filters);
        }

        /// <summary>
        /// The folders and secrets in the folder and its subfolders (the whole repository for a null
        /// folder) whose name contains any of the filters.
        /// </summary>
        public IEnumerable<SecretRepositoryEntity> ListEntities(SecretFolder folder, IEnumerable<string> filters)
        {
            // Null filters become an empty list, and an empty list matches every entity.
            var filterList = filters?.ToList() ?? new List<string>();
            // An entity is kept when any one filter matches its name.
            bool Matches(SecretRepositoryEntity entity) => filterList.Count == 0 || filterList.Any(f => entity.Name.IsMatch(f));

            var result = new List<SecretRepositoryEntity>();
            // The walk is depth-first with an explicit stack, so a deep folder tree does not
            // deepen the call stack.
            var pending = new Stack<SecretFolder>();
            // Pushing null starts the walk at the root, so the first pass lists the top-level
            // folders and secrets.
            pending.Push(folder);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                foreach (var child in _localStorage.GetChildFolders(current))
                {
                    if (Matches(child))
                    {
                        result.Add(child);
                    }
                    // Every child is pushed whether it matched or not, so matching entries below a
                    // non-matching folder are still found. For example, with filter "web", folder
                    // F (no match) is still walked and its secret "web" is added.
                    pending.Push(child);
                }
                // The secrets of each folder are added after its matching subfolders, so the
                // result mixes levels in walk order.
                result.AddRange(_localStorage.GetChildSecrets(current).Where(Matches));
            }

            return result;
        }

        public Task DeleteEntitiesMatching(SecretFolder folder, IEnumerable<string> filters)
        {
            // The matches go through DeleteItems, which handles nested folders and saves once.
            // With null or empty filters every entity under the folder matches, so all of them are
            // deleted.
            return DeleteItems(ListEntities(folder, filters));
        }

        private SecretRepositoryEntity SetFavorite(SecretRepositoryEntity entity, bool isFavorite)
        {
            if (entity is SecretFolder folder)
            {
                // The stored folder is looked up by id, and only its IsFavorite changes; any other
                // edits on the passed-in entity are ignored.
                var stored = _localStorage.GetFolder(folder.Id);
                stored.IsFavorite = isFavorite;
                return _localStorage.UpdateFolder(stored);
            }

            if (entity is Secret secret)
            {
                // The same approach as for folders: the stored secret is fetched by id, and only
                // its favorite flag is updated.
                var stored = _localStorage.GetSecret(secret.Id);
                stored.IsFavorite = isFavorite;
                return _localStorage.UpdateSecret(stored);
            }

            // This throws before any save. In FavoriteEntities, entities already processed stay
            // changed in memory but unsaved.
            throw new ArgumentException("entity must be a folder or a secret.");
        }
    }
}
