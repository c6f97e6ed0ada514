/*
 * Handles folder selections so that a burst of picks runs one selection at a time and ends on the
 * last one picked. OnFolderSelected records each incoming message under folderSelectionLock and
 * lets a single loop, guarded by folderSelectedFlag, process them. After each pass it reruns
 * SelectFolder only if a newer message was recorded meanwhile. SelectFolder cancels earlier secret
 * loading, runs under a semaphore, and refreshes the folder, secrets, content type and commands.
 * The parameterless overload turns the currently selected tree item into such a message.
 */
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        private async void OnFolderSelected(RepositoryFolderSelectedMessage message)
        {
            // Every call records its message as the latest, including calls that then return
            // because a loop is already running.
            await this.folderSelectionLock.WaitAsync();
            this.selectedFolderAndRepositoryKeys = message;
            this.folderSelectionLock.Release();

            // Only the call that moves the flag from 0 to 1 runs the loop; a later call returns
            // here and leaves its message for that loop to pick up.
            if (1 == Interlocked.CompareExchange(ref this.folderSelectedFlag, 1, 0))
            {
                return;
            }

            while (true)
            {
                using (var waitState = await AppWaitState.CreateWaitState(this.appWaitStateManager))
                {
                    await SelectFolder(message);
                }

                await this.folderSelectionLock.WaitAsync();
                var latestMessage = this.selectedFolderAndRepositoryKeys;
                this.folderSelectionLock.Release();

                // If no newer message was stored during the pass, the loop clears the flag and
                // ends; otherwise it processes the newest one.
                if (ReferenceEquals(message, latestMessage))
                {
                    Interlocked.CompareExchange(ref this.folderSelectedFlag, 0, 1);
                    return;
                }

                message = latestMessage;
            }
        }

        private async Task SelectFolder(RepositoryFolderSelectedMessage message)
        {
            // Cancels secret loading from a previous pick; this pick runs once that one has ended,
            // so the folder shown is the one picked last.
            var loading = this.CancelSecretsLoading();
            await this._repositorySelectedEventSemaphore.WaitAsync();
            try
            {
                // A newer pick may have cancelled this token while this call waited for the
                // semaphore; throwing here skips the stale work, and the catch below swallows it.
                loading.ThrowIfCancellationRequested();
                this.selectedRepositoryId = message.RepositoryId;

                if (this.selectedRepositoryId == null)
                {
                    this.ContentType = ExplorerContentType.Empty;
                    await this.ClearSecrets();
                }
                else
                {
                    await UpdateFolder(message, loading);
                }

                // The checks run in order: no repository gives Empty, a local repository gives
                // OfflineCache, then unlocking, then locked (PasswordRequest); an unlocked remote
                // repository gives Secrets.
                this.ContentType = this.selectedRepositoryId == null
                    ? ExplorerContentType.Empty
                    : this.Repository.IsLocalRepository
                        ? ExplorerContentType.OfflineCache
                        : this.repositoriesProvider.GetRepository(this.selectedRepositoryId).IsUnlocking
                            ? ExplorerContentType.Unlocking
                            : this.Repository.IsLocked
                                ? ExplorerContentType.PasswordRequest
                                : ExplorerContentType.Secrets;

                this.UpdateCommands();
            }
            catch (OperationCanceledException)
            {
            }
            catch (ConnectionCanceledByUserException)
            {
            }
            catch (ConnectionUnpublishedException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation and the two connection exceptions end quietly; any other failure is
                // shown to the user and logged.
                await this.errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                this.log.Error($"{ex}");
            }
            finally
            {
                // Released in finally so that the next pick can run even after an error.
                this._repositorySelectedEventSemaphore.Release();
            }
        }

        private async Task UpdateFolder(RepositoryFolderSelectedMessage message, CancellationToken loading)
        {
            var loadSecrets = true;

            // The repository is reselected when it changed, when the message forces it, or while
            // it is locked; an unlocked repository that is already selected only has its folder
            // remapped.
            if (this.selectedRepositoryId != this.repoValue?.Id || message.ForceRepositoryUpdate || this.repoValue?.IsLocked == true)
            {
                await this.SelectRepository(this.selectedRepositoryId, message.FolderId);

                // A repository that is still locked or unlocking gets no folder and no secret
                // load.
                if (this.repoValue.IsLocked || this.repoValue.IsUnlocking)
                {
                    this.Folder = null;
                    loadSecrets = false;
                }
            }
            else
            {
                FolderViewModel folderViewModel = null;

                // A message without a folder id leaves Folder null.
                if (message.FolderId != null)
                {
                    var mapper = this.mapper;
                    var secretFolder = await this.repoValue.Adapter.GetFolder(message.FolderId);
                    folderViewModel = mapper.Map<FolderViewModel>(secretFolder);
                }

                this.Folder = folderViewModel;
            }

            if (loadSecrets)
            {
                // The folder's first page: the request's offset counts the rows already shown.
                await this.ClearSecrets();
                await this.LoadSecrets(loading);
            }
        }

        /// <summary>
        /// Calls SelectFolder directly, so this path skips the coalescing loop and the wait state;
        /// an item that is neither a repository nor a folder does nothing.
        /// </summary>
        private async Task SelectFolder()
        {
            var item = this.selectedItem;

            if (item is RepositoryViewModel repository)
            {
                await this.SelectFolder(new RepositoryFolderSelectedMessage(this, repository.Id));
            }
            else
            {
                var folder = item as FolderViewModel;

                if (folder != null)
                {
                    await this.SelectFolder(new RepositoryFolderSelectedMessage(this, folder.RepositoryId, folder.Id));
                }
            }
        }
    }
}
