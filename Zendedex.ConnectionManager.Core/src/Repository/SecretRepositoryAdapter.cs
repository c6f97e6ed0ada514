/*
 * Asks the user to confirm deleting a batch of secret repository entities, then deletes them
 * through one repository adapter while an application wait state is held.
 */
namespace Zendedex.ConnectionManager.Core.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;


    using MvvmCross.Localization;

    using Zendedex.ConnectionManager.Common;
    using Zendedex.ConnectionManager.Common.Interfaces.Repository;
    using Zendedex.ConnectionManager.Common.Models;
    using Zendedex.ConnectionManager.Common.Utils;
    using Zendedex.ConnectionManager.Core.Constants;
    using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
    using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
    using Zendedex.ConnectionManager.Core.Localization;
    using Zendedex.ConnectionManager.Core.Utils;
    using Zendedex.ConnectionManager.SecretServer;

    internal partial class LocalRepositoryContentManager
    {
        public async Task DeleteSecrets(IEnumerable<SecretRepositoryEntity> repositoryEntities)
        {
            // Null and empty input both raise ArgumentNullException.
            if (repositoryEntities.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(repositoryEntities));
            }

            // Materialized once so the dialog and the deletion see the same entities.
            var toDelete = repositoryEntities
                .ToList();

            var notificationRequest = CreateDeleteNotificationRequest(toDelete);
            var confirmResponse = await _userNavigation
                .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(notificationRequest)
                .ConfigureAwait(false);

            // Declining cancels before any adapter is created or anything is deleted.
            if (!(bool)confirmResponse)
            {
                throw new OperationCanceledException();
            }

            using (var progress = await AppWaitState.CreateWaitState(_applicationState))
            {
                // The adapter comes from the first entity's repository, so every entity is deleted
                // through it.
                var repositoryAdapter = await _factory.CreateRepositoryAdapter(toDelete.First().SecretRepositoryId).ConfigureAwait(false);
                // Awaited inside the using block so the wait state lasts until deletion finishes,
                // and is released even if it throws.
                await Task.Run(async () => await repositoryAdapter.DeleteItems(toDelete));
            }
        }
    }
}
