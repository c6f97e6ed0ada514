/*
 * Adapts a Secret Server connection to the shared secret-repository interface. It supports only
 * browsing, paging, favorites and cache refresh, and every other operation throws
 * NotSupportedException. Connect must run first, because it stores the repository that each later
 * call passes to the adapter factory. The factory returns an ISecretServerRepositoryAdapter that
 * does the actual folder, secret and template lookups, and AutoMapper turns its results into the
 * common models. Favorite changes go through the retrying connection's REST client, and the
 * confirmed outcome is then passed to the repository adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models;
using System.Threading.Tasks;
using Autofac.Features.OwnedInstances;
using Common = Zendedex.ConnectionManager.Common;

namespace Mappings
{
    internal class SecretServerRepositoryAdapter : ISecretRepositoryAdapter
    {
        /// <summary>
        /// Taken from the Owned wrapper in the constructor. It supplies ConfigureRepository for
        /// Connect, and the REST client and ExecuteWithRetry used when favorites change.
        /// </summary>
        private readonly IRetryingSecretServerConnection RetryPolicy;
        private readonly AutoMapper.IMapper Mapper;
        private readonly ISecretServerAdapterFactory _adapterFactory;
        /// <summary>
        /// Stays null until Connect runs. It is also null if Connect got a repository that is not a
        /// SecretServerRepository, because of the as cast. Every factory call below passes this
        /// value as it stands.
        /// </summary>
        private SecretServerRepository Repository2;

        public SecretServerRepositoryAdapter(Owned<IRetryingSecretServerConnection> connection, IMapper mapper, ISecretServerAdapterFactory adapterFactory)
        {
            // Only Value is kept; the Owned wrapper itself is not stored in a field.
            RetryPolicy = connection.Value;
            Mapper = mapper;
            _adapterFactory = adapterFactory;
        }

        public Task Connect(SecretRepository repository)
        {
            Repository2 = repository as SecretServerRepository;
            // The original argument, not the cast result, goes to ConfigureRepository.
            return RetryPolicy.ConfigureRepository(repository);
        }

        public Task<SecretFolder> CreateFolder(SecretFolder folderToCreate)
        {
            // These methods are not async, so the unsupported ones throw at the moment they are
            // called rather than returning a faulted task.
            throw new NotSupportedException();
        }

        public Task<Common.Models.Secret> CreateSecret(Common.Models.Secret secret)
        {
            throw new NotSupportedException();
        }

        public Task DeleteFolder(SecretFolder folder)
        {
            throw new NotSupportedException();
        }

        public Task DeleteSecret(Common.Models.Secret secret)
        {
            throw new NotSupportedException();
        }
        public async Task<IEnumerable<SecretFolder>> GetChildFolders(SecretFolder folder)
        {
            // Each call asks the factory for an adapter for the stored repository. ToList
            // materializes the folders, so the caller gets a finished collection.
            var repository = await _adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);
            var folders = await repository.GetSubFolders(folder);
            return folders.ToList();
        }

        public Task<IEnumerable<SecretFolder>> GetChildFolders()
        {
            // Delegates with a null folder, which reaches GetSubFolders unchanged.
            return GetChildFolders(null);
        }

        public Task<IEnumerable<Common.Models.Secret>> GetChildSecrets(SecretFolder folder)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Common.Models.Secret>> GetChildSecrets()
        {
            throw new NotSupportedException();
        }

        public async Task<SecretFolder> GetFolder(string id)
        {
            var repository = await _adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);
            // The folder from GetFolderById is returned as is, without a mapping step.
            var folder = await repository.GetFolderById(id);
            return folder;
        }

        public Task<IEnumerable<SecretFolder>> GetFolders()
        {
            throw new NotSupportedException();
        }

        public Task<Common.Models.Secret> GetSecret(string id)
        {
            throw new NotSupportedException();
        }

        public Task<SecretFolder> UpdateFolder(SecretFolder folder)
        {
            throw new NotSupportedException();
        }

        public Task<Common.Models.Secret> UpdateSecret(Common.Models.Secret secret)
        {
            throw new NotSupportedException();
        }

        public Task<Common.Models.Secret> MoveSecret(SecretFolder destinationFolder, Common.Models.Secret secret)
        {
            throw new NotSupportedException();
        }

        public Task<SecretFolder> MoveFolder(SecretFolder destinationFolder, SecretFolder folder)
        {
            throw new NotSupportedException();
        }

        public async Task RefreshFoldersCache()
        {
            // Unlike the other two refresh methods, this one creates no adapter. It only asks the
            // factory to release the one tied to Repository2.
            await _adapterFactory.ReleaseRepositoryAdapter(Repository2);
        }

        public async Task RefreshFavoritesCache()
        {
            var repository = await _adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);
            // Favorites refresh calls ResetCache, while the shared-secrets refresh below calls
            // Flush.
            await repository.ResetCache().ConfigureAwait(false);
        }

        public async Task RefreshSharedSecretsCache()
        {
            var repository = await _adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);
            await repository.Flush().ConfigureAwait(false);

        }

        private async Task<Tuple<List<SecretFolder>, int>> SearchFolders(ISecretServerRepositoryAdapter client, GetEntitiesRequest request)
        {
            // Fetches from position 0 up to Offset + PageSize, then slices locally. With Offset 20
            // and PageSize 10 it requests 30 folders, and Skip and Take keep positions 20 to 29.
            // The second tuple item is the total folder count.
            var result = await client.GetFoldersPage(request, 0, request.Offset + request.PageSize);
            var folders = result.Item1;
            var totalCount = result.Item2;
            var mappedFolders = folders.Skip(request.Offset).Take(request.PageSize);
            var mappedfolders = Mapper.Map<IEnumerable<SecretFolder>>(mappedFolders).ToList();
            return new Tuple<List<SecretFolder>, int>(mappedfolders, totalCount);
        }

        private async Task<Tuple<List<SecretServerSecret>, int>> SearchSecrets(ISecretServerRepositoryAdapter client, GetEntitiesRequest request, int offset, int pageSize)
        {
            // Unlike SearchFolders, the offset and size go straight to GetSecretsPage, so no local
            // Skip or Take is applied. Item2 is the total secret count.
            var result = await client.GetSecretsPage(request, offset, pageSize);
            var secrets = result.Item1;
            var totalCount = result.Item2;
            var mappedSecrets = Mapper.Map<IEnumerable<SecretServerSecret>>(secrets);
            var mappedSecretsList = mappedSecrets.ToList();
            return new Tuple<List<SecretServerSecret>, int>(mappedSecretsList, totalCount);
        }
        public async Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
        {
            // An empty or null SortColumn is rejected before any adapter is created; the exception
            // message is only the property name.
            if (string.IsNullOrEmpty(request.SortColumn)) throw new ArgumentException(nameof(request.SortColumn));

            var repository = await this._adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);
            // In secrets-only mode the request's Offset and PageSize apply to secrets directly,
            // and folders are never queried.
            if (request.ReturnSecretsOnly)
            {
                var secrets = await this.SearchSecrets(repository, request, request.Offset, request.PageSize);
                return new GetEntitiesResult
                {
                    Entities = secrets.Item1.ToList<SecretRepositoryEntity>(),
                    TotalCount = secrets.Item2
                };
            }

            var entities = new List<SecretRepositoryEntity>();
            // search folders
            var folders = await this.SearchFolders(repository, request);
            // This is the total number of folders, not the number that landed on this page.
            var foldersCount = folders.Item2;
            entities.AddRange(folders.Item1);
            // if page size is greater than folders on page, search secrets for remainder
            if (entities.Count() >= request.PageSize)
            {
                // The page is already full of folders. Secrets are still queried, but only so
                // their total can be added to TotalCount; the returned secrets are discarded.
                var secretsTotal = await this.SearchSecrets(repository, request, 0, request.PageSize);
                return new GetEntitiesResult
                {
                    Entities = entities,
                    TotalCount = foldersCount + secretsTotal.Item2
                };
            }
            // If this page holds any folders, secrets begin at 0 right after them; otherwise the
            // offset is moved past all folders. With 25 folders, Offset 20 and PageSize 10, five
            // folders are followed by secrets 0 to 4. With Offset 30, no folders come back and
            // secrets start at 5.
            var startSecrets = entities.Count() > 0 ? 0 : request.Offset - foldersCount;
            var count = request.PageSize - entities.Count();
            var secretsResult = await this.SearchSecrets(repository, request, startSecrets, count);
            entities.AddRange(secretsResult.Item1);
            // From here foldersCount holds the combined folder and secret total.
            foldersCount += secretsResult.Item2;

            return new GetEntitiesResult
            {
                Entities = entities,
                TotalCount = foldersCount
            };
        }



        public async Task<IEnumerable<SecretRepositoryEntity>> GetFavorites()
        {
          
            var entities = new List<SecretRepositoryEntity>();
            var repository = await this._adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);

            // Secrets are added before folders, so every secret in the result precedes any folder.
            entities.AddRange(Mapper.Map<IEnumerable<SecretServerSecret>>(await repository.ListSecrets()));
            entities.AddRange(Mapper.Map<IEnumerable<SecretFolder>>(await repository.ListFolders()));

            return entities;
        }

        public async Task<SecretRepositoryEntity> FavoriteEntity(SecretRepositoryEntity entity, bool isFavorite)
        {
            // The adapter is created before the type checks, so it is requested even for an entity
            // that ends at the ArgumentException.
            var repository = await this._adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);
            if(entity is Common.Models.SecretFolder folder)
            {
                // The REST call runs through ExecuteWithRetry. Item1 must echo the requested
                // state; otherwise the request counts as incomplete and no local state changes.
                var result = await RetryPolicy.ExecuteWithRetry(() => RetryPolicy.RestClient.GetAcknowledgementsSignedUnsigned(folder.Id, isFavorite), null).ConfigureAwait(false);
                if(result.Item1 != isFavorite)
                {
                    throw new Exception("Incomplete request.");
                }

                // Only after the server confirms is the flag set. Item2 of the response is then
                // handed to DeleteSecrets.
                folder.IsFavorite = isFavorite;
                await repository.DeleteSecrets(result.Item2);
                return folder;

            }
            if(entity is Common.Models.SecretServerSecret secret)
            {
                // Same confirm-then-apply pattern as folders, but through SetSecretFavoritedAsync.
                var result = await RetryPolicy.ExecuteWithRetry(() => RetryPolicy.RestClient.SetSecretFavoritedAsync(secret.Id, isFavorite), null).ConfigureAwait(false);
                if (result.Item1 != isFavorite)
                {
                    throw new Exception("Incomplete request.");
                }

                secret.IsFavorite = isFavorite;
                // The secret, now carrying its new IsFavorite value, is written back through the
                // adapter.
                await repository.UpdateSecret(secret);
                return secret;

            }
            // Reached for any entity that is neither a SecretFolder nor a SecretServerSecret.
            throw new ArgumentException("entity must be a folder or a secret.");
        }

        public Task<Common.Models.Secret> CopySecret(SecretFolder destinationFolder, Common.Models.Secret secret)
        {
            throw new NotSupportedException();
        }

        public Task<SecretFolder> CopyFolder(SecretFolder destinationFolder, SecretFolder folder)
        {
            throw new NotSupportedException();
        }

        public Task DeleteItems(IEnumerable<SecretRepositoryEntity> items)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<SecretRepositoryEntity>> FavoriteEntities(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite)
        {
            var results = new List<SecretRepositoryEntity>();
            // Entities are handled one at a time in input order. If one throws, earlier ones stay
            // changed, later ones are not attempted, and no partial list is returned.
            foreach (var entity in entities)
            {
                var result = await FavoriteEntity(entity, isFavorite).ConfigureAwait(false);
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// Get secrets marked as shared
        /// </summary>
        /// <returns>list of shared secrets</returns>
        public async Task<IEnumerable<SecretRepositoryEntity>> GetSharedSecrets()
        {
            // Results of ListSecretItems are mapped to SecretServerSecret and copied into a new
            // list.
            var repository = await this._adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);
            var entities = new List<SecretRepositoryEntity>();

            entities.AddRange(Mapper.Map<IEnumerable<SecretServerSecret>>(await repository.ListSecretItems()));

            return entities;
        }

        public async Task<List<SecretRepositoryEntityConnectionType>> GetEntitiesConnectionTypes()
        {
            var repository = await this._adapterFactory.CreateRepositoryAdapter(Repository2).ConfigureAwait(false);
            // The fixed Secret Server entry always comes first, followed by the entries mapped
            // from the adapter's secret templates.
            var connectionTypes = new List<SecretRepositoryEntityConnectionType>
            {
                new SecretServerEntityConnectionType { Name = "Secret Server" }
            };

            var templates = await repository.GetSecretTemplates();
            var templateTypes = Mapper.Map<List<SecretServerEntityConnectionType>>(templates);
            connectionTypes.AddRange(templateTypes);

            return connectionTypes;
        }

        public Task<IEnumerable<SecretRepositoryEntity>> SearchEntities(SecretFolder parentFolder, SecretFolder folder, IEnumerable<string> filters)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<SecretRepositoryEntity>> SearchEntitiesAsync(SecretFolder parentFolder, SecretFolder folder, IEnumerable<string> filters)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<SecretRepositoryEntity> ListEntities(SecretFolder folder, IEnumerable<string> filters)
        {
            throw new NotSupportedException();
        }

        public Task DeleteEntitiesMatching(SecretFolder folder, IEnumerable<string> filters)
        {
            throw new NotSupportedException();
        }
    }
}
