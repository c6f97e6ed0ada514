/*
 * Keeps one configured repository adapter per repository id, creating it on first request and
 * disconnecting and dropping it when it is released or when the messenger reports that the
 * repository was disconnected, locked or deleted, or that local storage was unloaded. Creation
 * uses a lookup outside the lock, then a second lookup under a single-slot semaphore. Removal does
 * not take the semaphore; it relies on the dictionary's atomic TryRemove. New adapters are
 * resolved from the lifetime scope and configured before they are cached.
 */
using Autofac;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Mappings
{
    internal class RepositoryCache : ISecretServerAdapterFactory
    {
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// The tokens are kept in fields for the object's lifetime, because an MvvmCross
        /// subscription ends once its token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _repositoryDisconnectedToken;
        private readonly MvxSubscriptionToken _repositoryLockedToken;
        private readonly MvxSubscriptionToken _repositoryDeletedToken;
        private readonly MvxSubscriptionToken _localStorageUnloadedToken;
        private readonly ConcurrentDictionary<string, ISecretServerRepositoryAdapter> _repositories = new ConcurrentDictionary<string, ISecretServerRepositoryAdapter>();
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        public RepositoryCache(ILifetimeScope scope, IMvxMessenger messenger)
        {
            _scope = scope;
            _repositoryDisconnectedToken = messenger.Subscribe<RepositoryDisconnectedMessage>(Handle);
            _repositoryLockedToken = messenger.Subscribe<RepositoryLockedMessage>(Handle);
            _repositoryDeletedToken = messenger.Subscribe<RepositoryDeletedMessage>(Handle);
            // Only the unload message is delivered on the main thread; the others use the
            // messenger's default delivery.
            _localStorageUnloadedToken = messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(Handle);
        }

        private async void Handle(RepositoryLockedMessage message)
        {
            await RemoveRepositoryAsync(message.RepositoryId);
        }

        private async void Handle(RepositoryDeletedMessage message)
        {
            await RemoveRepositoryAsync(message.RepositoryId);
        }

        private async void Handle(LocalStorageUnloadedMessage message)
        {
            // The keys are copied first so the loop walks a fixed list while entries are removed,
            // and each adapter is disconnected in turn before the next.
            foreach (var repositoryId in _repositories.Keys.ToArray())
            {
                await RemoveRepositoryAsync(repositoryId).ConfigureAwait(false);
            }
        }

        private async void Handle(RepositoryDisconnectedMessage message)
        {
            await RemoveRepositoryAsync(message.RepositoryId);
        }

        public async Task<ISecretServerRepositoryAdapter> CreateRepositoryAdapter(SecretRepository repository)
        {
            // Fast path: a cached adapter is returned without touching the semaphore.
            if(!_repositories.TryGetValue(repository.Id, out var secretServerRepository))
            {
                await _semaphoreSlim.WaitAsync().ConfigureAwait(false);

                try
                {
                    // Checked again because another caller may have added this id while this one
                    // waited.
                    if (!_repositories.TryGetValue(repository.Id, out secretServerRepository))
                    {
                        // The semaphore is held during configuration, so adapters for different
                        // ids are also created one at a time. If this throws, nothing is cached
                        // and the finally block still releases the semaphore.
                        secretServerRepository = await CreateRepositoryAsync(repository);
                        _repositories[repository.Id] = secretServerRepository;
                    }
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
            }

            return secretServerRepository;
        }

        private async Task<ISecretServerRepositoryAdapter> CreateRepositoryAsync(SecretRepository repository)
        {
            var secretServerRepository = _scope.Resolve<ISecretServerRepositoryAdapter>();
            await secretServerRepository.ConfigureRepository(repository).ConfigureAwait(false);
            return secretServerRepository;
        }

        public Task ReleaseRepositoryAdapter(SecretRepository repository)
        {
            return RemoveRepositoryAsync(repository.Id);
        }

        private async Task RemoveRepositoryAsync(string repositoryId)
        {
            // TryRemove lets only one caller take a given adapter, so it is disconnected once, and
            // an unknown id does nothing.
            if (_repositories.TryRemove(repositoryId, out var repository))
            {
                await repository.Disconnect();
            }
        }
    }
}
