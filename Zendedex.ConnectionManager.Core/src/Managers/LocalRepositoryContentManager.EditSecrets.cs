/*
 * Opens edit dialogs for a selection of repository items and saves whatever the user confirms. The
 * items are split into RDP secrets, SSH secrets and folders. Each group gets a single-item dialog
 * when it has one member and a bulk dialog when it has more. Confirmed RDP and SSH edits are
 * gathered into one list and saved together; folders are edited and saved afterwards. The method
 * returns the entities the adapter gives back from those saves.
 */
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Editing local items through their dialogs, taken from a second SecretViewModel that stood out
    /// of the build (its only member); EditItems hands the items it reads again to it.
    /// </summary>
    internal partial class LocalRepositoryContentManager
    {
        /// <summary>
        /// Returns only items saved through the adapter, so the list is empty when every dialog is
        /// cancelled or no item is an RDP secret, SSH secret or folder.
        /// </summary>
        public async Task<List<SecretRepositoryEntity>> EditSecretsAsync(List<SecretRepositoryEntity> selectedItems)
        {
            // A null list and an empty list both throw, which guarantees that selectedItems[0]
            // below exists.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                throw new ArgumentNullException(nameof(selectedItems));
            }

            var firstItem = selectedItems[0];
            // Every save in this method goes through this one adapter, chosen by the first item's
            // SecretRepositoryId.
            var adapter = await _secretRepositoryProvider.CreateRepositoryAdapter(firstItem.SecretRepositoryId).ConfigureAwait(false);

            // With parent ids A, A, A this is true and folder A is fetched. With A, A, B it is
            // false, parentFolder stays null and the requests mark DifferentParentFolders. When
            // all items share a null parent, it is true but nothing is fetched.
            var sameParentFolder = selectedItems.All(x => x.ParentFolderId == firstItem.ParentFolderId);
            var parentFolder = sameParentFolder && firstItem.ParentFolderId != null
                ? await adapter.GetFolder(firstItem.ParentFolderId)
                : null;

            var updatedItems = new List<SecretRepositoryEntity>();

            // OfType splits by runtime type, so items of any other type fall out of all three
            // lists and are neither edited nor returned.
            var rdpSecrets = selectedItems
                .OfType<RdpSecret>()
                .ToList();

            var sshSecrets = selectedItems
                .OfType<SshSecret>()
                .ToList();

            var folders = selectedItems
                .OfType<SecretFolder>()
                .ToList();

            // Stays null until a secret dialog is confirmed; null means there is nothing to save.
            List<Secret> secrets = null;

            // Carries both the first secret and the whole list, so one request object serves both
            // the single and the bulk dialog.
            var rdpRequest = rdpSecrets.Count != 0
                ? new RdpSecretRequest
                {
                    DifferentParentFolders = !sameParentFolder,
                    ParentFolder = parentFolder,
                    Secret = rdpSecrets[0],
                    Secrets = rdpSecrets
                }
                : null;

            // A count of zero matches neither branch, so a null request is never passed to a
            // dialog.
            if (rdpSecrets.Count == 1)
            {
                var result = await _navigationService.Navigate<EditRdpSecretDialogViewModel, RdpSecretRequest, RdpSecretResponse>(rdpRequest);

                if (result != null && result.Result)
                {
                    secrets = new List<Secret> { result.Secret };
                }
            }

            if (rdpSecrets.Count > 1)
            {
                var result = await _navigationService.Navigate<BulkEditRdpSecretsDialogViewModel, RdpSecretRequest, RdpSecretResponse>(rdpRequest).ConfigureAwait(false);

                if (result != null && result.Result)
                {
                    // Each bulk result is cast to the Secret base type to fit the shared list.
                    secrets = result.Secrets.Select(x => (Secret)x).ToList();
                }
            }

            // Unlike the RDP request, this one also carries the session's user settings.
            var sshRequest = sshSecrets.Count != 0
                ? new SshSecretRequest
                {
                    UserSettings = _appSession.UserSettings,
                    DifferentParentFolders = !sameParentFolder,
                    ParentFolder = parentFolder,
                    Secret = sshSecrets[0],
                    Secrets = sshSecrets
                }
                : null;

            if (sshSecrets.Count == 1)
            {
                var result = await _navigationService.Navigate<EditSshSecretDialogViewModel, SshSecretRequest, SshSecretResponse>(sshRequest);

                // A dialog closed without a result returns null, so each result is null-checked.
                if (result != null && result.Result)
                {
                    // An RDP dialog may already have filled the list. For example, two confirmed
                    // RDP secrets plus one SSH secret give three entries for the single save loop.
                    if (secrets != null)
                    {
                        secrets.Add(result.Secret);
                    }
                    else
                    {
                        secrets = new List<Secret> { result.Secret };
                    }
                }
            }

            if (sshSecrets.Count > 1)
            {
                var result = await _navigationService.Navigate<BulkEditSshSecretsDialogViewModel, SshSecretRequest, SshSecretResponse>(sshRequest).ConfigureAwait(false);

                if (result != null && result.Result)
                {
                    if (secrets != null)
                    {
                        secrets.AddRange(result.Secrets);
                    }
                    else
                    {
                        secrets = result.Secrets.Select(x => (Secret)x).ToList();
                    }
                }
            }

            // Saving starts only after both secret dialogs have closed. One wait state covers
            // every save, and each save is awaited before the next starts.
            if (secrets != null)
            {
                using (await AppWaitState.CreateWaitState(_messengerService))
                {
                    foreach (var secret in secrets)
                    {
                        // The entity returned by the adapter is what is recorded, not the object
                        // the dialog produced.
                        await Task.Run(async () => updatedItems.Add(await adapter.UpdateSecret(secret)));
                    }
                }
            }

            // Folder dialogs open only after the secret saves have finished.
            var folderRequest = folders.Count != 0
                ? new EditFolderRequest
                {
                    DifferentParentFolders = !sameParentFolder,
                    ParentFolder = parentFolder,
                    Folder = folders[0],
                    Folders = folders
                }
                : null;

            if (folders.Count == 1)
            {
                var result = await _navigationService.Navigate<EditFolderDialogViewModel, EditFolderRequest, FolderDialogResponse>(folderRequest).ConfigureAwait(false);

                if (result != null && result.Result)
                {
                    var folder = result.Folder;

                    // The wait state wraps only the save, not the dialog that came before it.
                    using (await AppWaitState.CreateWaitState(_messengerService))
                    {
                        await Task.Run(async () => updatedItems.Add(await adapter.UpdateFolder(folder)));
                    }
                }
            }

            if (folders.Count > 1)
            {
                var result = await _navigationService.Navigate<BulkEditFoldersDialogViewModel, EditFolderRequest, FolderDialogResponse>(folderRequest).ConfigureAwait(false);

                if (result != null && result.Result)
                {
                    var editedFolders = result.Folders;

                    using (await AppWaitState.CreateWaitState(_messengerService))
                    {
                        // Folders are saved one at a time, so the result lists RDP secrets, then
                        // SSH secrets, then folders.
                        foreach (var folder in editedFolders)
                        {
                            await Task.Run(async () => updatedItems.Add(await adapter.UpdateFolder(folder)));
                        }
                    }
                }
            }

            return updatedItems;
        }
    }
}
