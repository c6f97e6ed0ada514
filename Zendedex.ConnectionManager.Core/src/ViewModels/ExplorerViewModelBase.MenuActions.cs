using AutoMapper;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Allows user access into a secret repository
    /// </summary>
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// Sets or clears the favorite flag of a secret or folder and reloads the content.
        /// </summary>
        public async Task Favorite(RepositoryEntityViewModel viewModel, bool isFavorite)
        {
            // The wait state wraps the whole operation, so it is held until the reload below
            // finishes.
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                // A call that arrives while another operation has set isLoading is dropped, not
                // queued.
                if (!isLoading)
                {
                    isLoading = true;

                    try
                    {
                        var result = await favoriteSecretsProvider.Favorite
                        (
                            viewModel.Entity,
                            isFavorite
                        );

                        // Reloads the content so the list shows the new favorite state; the result of
                        // SetFavorite is not used.
                        await UpdateContent(true);
                    }
                    finally
                    {
                        // Cleared even if SetFavorite or UpdateContent throws.
                        isLoading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the copy-paste functionality can be enabled
        /// </summary>
        public bool CanPaste()
        {
            return copyPasteManager.HasData;
        }

        /// <summary>
        /// Shared logic for clicking the add SSH group menu item
        /// </summary>
        private async void AddSshGroup()
        {
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                if (!isLoading)
                {
                    isLoading = true;

                    try
                    {
                        // Publishes only after the reload, so listeners see a folder whose content
                        // already includes the new group.
                        var result = await CreateSshGroup(Folder);

                        await UpdateContent(true);

                        // result.id comes from the object returned by CreateSshGroup.
                        messenger.Publish(new SshGroupCreatedMessage(this, result.id));
                    }
                    finally
                    {
                        isLoading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Standard logic for the copy and cut commands
        /// </summary>
        /// <param name="entities">The selected secrets and folders</param>
        /// <param name="isCopying">if they are being copied or cut</param>
        public async void CutCopyAction(List<SecretRepositoryEntity> entities, bool isCopying)
        {
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                if(!isLoading)
                {
                    isLoading = true;

                    // Copying keeps the source items and cutting moves them, so the paste that
                    // follows knows whether the source items stay (the copy-paste manager records
                    // the command with the entries).
                    await (isCopying ? copyPasteManager.Copy(entities)
                                     : copyPasteManager.Cut(entities));
                    // Only copying publishes FolderCutCopyMessage; cutting publishes nothing here.
                    if (isCopying) messenger.Publish(new FolderCutCopyMessage(this));
                    isLoading = false;
                }
            }
        }

        /// <summary>
        /// Shared logic for clicking the refresh menu item
        /// </summary>
        private async void Refresh()
        {
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                if (!isLoading)
                {
                    isLoading = true;

                    // RefreshAction runs synchronously, so isLoading is cleared as soon as the
                    // message is published, not when listeners finish.
                    RefreshAction();

                    isLoading = false;
                }
            }
        }

        #region Commands and Notification Handling

        /// <summary>
        /// Shared logic for the refresh menu button
        /// </summary>
        protected virtual void RefreshAction()
        {
            // Folder can be null, in which case a null folder id is published for the repository.
            messenger.Publish<ExplorerFolderRefreshedMessage>(new ExplorerFolderRefreshedMessage(this, Repository.Id, Folder?.Id));
        }

        /// <summary>
        /// Returns true if the secret unfavorite menu item should be enabled.
        /// </summary>
        private bool CanToggleUnfavorite(RepositoryEntityViewModel viewModel)
        {
            // The viewModel argument is not used; the result depends only on CanUnfavorite.
            return CanUnfavorite;
        }

        /// <summary>
        /// Returns true if the secret favorite menu item should be enabled.
        /// </summary>
        private bool CanToggleFavorite(RepositoryEntityViewModel viewModel)
        {
            return CanFavorite;
        }

        private bool CanCopyCut() => CanCopy;
        /// <summary>
        /// Deleting is enabled by either folder edit rights or secret edit rights.
        /// </summary>
        private bool CanDelete() => CanEdit || CanEditSecret;
        /// <summary>
        /// Multi-select follows the same rule as copy.
        /// </summary>
        private bool CanMultiSelect() => CanCopy;

        private void ImportXml() => TriggerImport(ImportFileType.Xml);
        private void ImportCsv() => TriggerImport(ImportFileType.Csv);
        private void ImportPsm() => TriggerImport(ImportFileType.Psm);
        private void ImportDsv() => TriggerImport(ImportFileType.Dsv);
        private void ImportRdm() => TriggerImport(ImportFileType.Rdm);

        /// <summary>
        /// Returns true if the export excel menu item should be enabled.
        /// </summary>
        private bool CanExportExcel()
        {
            return CanCopy;
        }

        /// <summary>
        /// Returns true if the export xml menu item should be enabled.
        /// </summary>
        private bool CanExportXml()
        {
            return CanCopy;
        }

        /// <summary>
        /// Returns true if the create folder menu item should be enabled.
        /// </summary>
        private bool CanCreateFolder()
        {
            // Inside the current folder, creating a folder needs CanRemoteModify; otherwise it
            // needs CanCreateSecret.
            var value = InCurrentFolder ? CanRemoteModify : CanCreateSecret;
            return value;
        }

        /// <summary>
        /// Returns true if the refresh menu item should be enabled.
        /// </summary>
        private bool CanRefresh()
        {
            return CanRemoteModify;
        }

        /// <summary>
        /// Returns true if the add SSH group menu item should be enabled.
        /// </summary>
        private bool CanAddSshGroup()
        {
            return CanCreateSshGroup;
        }

        /// <summary>
        /// Returns true if the secret edit menu item should be enabled.
        /// </summary>
        private bool CanEditSecretCmd()
        {
            return CanEditSecret;
        }

        /// <summary>
        /// Returns true if the item is not on the excepted items list
        /// </summary>
        private bool HandleExceptItem(SecretRepositoryEntity item)
        {
            //Checking to see if the item is on our excepted items list
            return !ExceptedItems.Contains(item.Id);
        }

        /// <summary>
        /// Returns true if the item is not on the excepted items list
        /// </summary>
        private bool HandleExceptItem(RepositoryEntityViewModel item) => !ExceptedItems.Contains(item.Id);

        #endregion

        private RepositoryEntityViewModel MapToViewModel(SecretRepositoryEntity entity)
        {
            // Any entity that is not a Secret is mapped as a folder, so other subclasses also
            // become FolderViewModel.
            return entity is Secret ? (RepositoryEntityViewModel)mapper.Map<SecretViewModel>(entity)
                                    : mapper.Map<FolderViewModel>(entity);
        }

        private RepositoryEntityViewModel MapEntityToViewModel(SecretRepositoryEntity entity)
        {
            return entity is Secret ? (RepositoryEntityViewModel)mapper.Map<SecretViewModel>(entity)
                                    : mapper.Map<FolderViewModel>(entity);
        }

        private void RemoveFromContent(RepositoryEntityViewModel viewModel)
        {
            Content.Remove(viewModel);
        }

        /// <summary>
        /// If Folder is null, this is true only for entities whose ParentFolderId is null.
        /// </summary>
        private bool IsInFolder(SecretRepositoryEntity entity) => entity.ParentFolderId == Folder?.Id;
    }
}
