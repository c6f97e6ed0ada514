/*
 * Defines the commands that act on explorer items. Create and CreateInSelectedFolder create a
 * secret in a folder. Copy and Cut put the bulk selection into the shared copyPasteManager. Edit
 * resolves a content manager that fits the repository type from the Autofac scope. AccessRequest
 * runs the access wizard and then reloads the content. Each command property builds a new
 * MvxCommand every time it is read.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Autofac;
using MvvmCross.Commands;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        public ICommand Create => new MvxCommand(async () =>
        {
            await ContentManager.CreateSecret(Repository.Repository, Folder?.SecretFolder);
        });

        public ICommand CreateInSelectedFolder => new MvxCommand(async () =>
        {
            // Uses the selected folder only when one is selected and InCurrentFolder is false;
            // otherwise it falls back to the current Folder, which may be null.
            var folder = selectedItem is FolderViewModel && !InCurrentFolder ? selectedItem as FolderViewModel : Folder;
            await ContentManager.CreateSecret(Repository.Repository, folder?.SecretFolder);
        });

        public ICommand Copy => new MvxCommand( async () =>
        {
            var items = await GetItemsForBulkCommand();

            // The Item2 count decides whether anything happens, but Item1 is what gets stored.
            if (items.Item2.Count>0)
            {
                await copyPasteManager.Copy(items.Item1);
            }
        });

        public ICommand Cut => new MvxCommand(async () =>
        {
            var items = await GetItemsForBulkCommand();

            if (items.Item2.Count > 0)
            {
                await copyPasteManager.Cut(items.Item1);
            }
        });

        public ICommand Edit => new MvxCommand( async () =>
            {
                var repository = repositoriesProvider.GetRepository(selectedItem.RepositoryId);
                // Secret Server repositories get ISecretServerRepositoryContentManager and every
                // other type gets ILocalRepositoryContentManager; both are used through
                // IRepositoryContentManager.
                var repositoryManager = scope.Resolve(repository.Type == Common.Constants.SecretRepositoryType.SecretServer?typeof(ISecretServerRepositoryContentManager):typeof(ILocalRepositoryContentManager)) as IRepositoryContentManager;
                await repositoryManager.EditItems(new List<Common.Models.SecretRepositoryEntity>() { selectedItem.Entity });
            });

        public ICommand AccessRequest => new MvxCommand(async () =>
        {
            var dialogResult = await secretManager.AccessSecretWizard(((SecretServerSecretViewModel)selectedItem).Entity as SecretServerSecret);
            // A null wizard result skips the reload.
            if (dialogResult != null)
            {
                await ReloadContentToShowEntity(dialogResult, true);
            }
        });

        /// <summary>
        /// Calls Copy when keepCopied is true and Cut otherwise, so the flag it passes matches the
        /// KeepCopied value that CopyPasteManager sets.
        /// </summary>
        private async void CopyOrCut(List<SecretRepositoryEntity> items, bool keepCopied)
        {
            if (keepCopied)
            {
                await copyPasteManager.Copy(items);
            }
            else
            {
                await copyPasteManager.Cut(items);
            }
        }
    }
}
