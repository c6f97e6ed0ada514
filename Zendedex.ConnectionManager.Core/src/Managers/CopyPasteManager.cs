/*
 * Keeps one pending copy or cut selection of secret repository entities, guarded by a single-slot
 * semaphore so writes and reads never interleave. Copy, Cut and Reset each replace the stored
 * command and list under the lock, release it, then publish a change message carrying this manager
 * so subscribers can query it again. GetCurrentCommand reads both values under the same lock and
 * returns a fresh list.
 */
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Messages;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public class CopyPasteManager : ICopyPasteManager
    {
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Initial and maximum count of 1 make this an async mutex, which works across the awaits
        /// where a lock statement cannot be used.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        private List<SecretRepositoryEntity> entities;
        /// <summary>
        /// Null means nothing is pending; HasData reads this field without taking the semaphore.
        /// </summary>
        private ItemCommandType? currentCommand;

        public CopyPasteManager(IMvxMessenger messenger)
        {
            this.messenger = messenger;
        }
        public bool HasData => currentCommand != null;

        public async Task Copy(IEnumerable<SecretRepositoryEntity> entities)
        {
            // Null or empty input is rejected before locking, so a failed call keeps the previous
            // selection and publishes nothing.
            if (entities == null || !entities.Any())
            {
                throw new ArgumentException(Resources.CannotValidateEntitiesEmpty);
            }
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                this.currentCommand = ItemCommandType.Copy;
                // Copying into a new list means later changes to the caller's collection do not
                // reach the stored selection.
                this.entities = new List<SecretRepositoryEntity>(entities);
                this.entities.ForEach(x => { });
            }
            finally
            {
                semaphoreSlim.Release();
            }
            // Publishing after Release lets a subscriber that calls GetCurrentCommand take the
            // semaphore without waiting on this method.
            messenger.Publish(new CopyPasteCommandChangedMessage(this));
        }
        public async Task Cut(IEnumerable<SecretRepositoryEntity> entities)
        {

            if (entities == null || !entities.Any())
            {
                throw new ArgumentException(Resources.CannotValidateEntitiesEmpty);
            }
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                this.currentCommand = ItemCommandType.Cut;
                this.entities = new List<SecretRepositoryEntity>(entities);
                this.entities.ForEach(x => { });
            }
            finally
            {
                semaphoreSlim.Release();
            }
            messenger.Publish(new CopyPasteCommandChangedMessage(this));

        }


        public async Task Reset()
        {
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                this.entities = null;
                this.currentCommand = null;
            }
            finally
            {
                semaphoreSlim.Release();
            }
            messenger.Publish(new CopyPasteCommandChangedMessage(this));
        }

        public async Task<Tuple<ItemCommandType?, List<SecretRepositoryEntity>>> GetCurrentCommand()
        {
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // Callers get a copy and cannot change the stored list; when nothing is pending
                // the result is (null, null).
                var localEntities = this.entities != null && currentCommand.HasValue
                    ? new List<SecretRepositoryEntity>(this.entities)
                    : null;
                return new Tuple<ItemCommandType?, List<SecretRepositoryEntity>>(this.currentCommand, localEntities);
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
    }
}
