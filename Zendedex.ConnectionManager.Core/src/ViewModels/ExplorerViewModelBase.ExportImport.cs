/*
 * Runs the explorer's export, import and website-launch commands. Export and import hold an
 * application wait state for their whole run and report failures to the user and the log instead
 * of rethrowing. Export asks a dialog for the target path and password option, then writes either
 * the single selected entity or the bulk selection through ExportImportLocalStorage. Import hands
 * the target folder and file type to ContentManager.
 */
using System;
using System.Linq;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// For an export, selected secrets are saved to a specified local location
        /// </summary>
        public async void Export()
        {
            try
            {
                // The wait state covers both the dialog and the write, and disposing it ends the
                // wait even when an exception leaves the block.
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    var exportRequest = new ExportEntityRequest
                    {
                        EntityName = (selectedItem ?? selectedItems.First()).Name
                    };

                    var result = await navigationService.Navigate<ExportEntityDialogViewModel, ExportEntityRequest, ExportEntityResponse>(exportRequest);
                    // A false result means the dialog was dismissed, so nothing is written.
                    if (result.Result)
                    {
                        var exportFilePath = result.Path;

                        var exportOptions = new ExportOptions {ExportPassword = result.IsExportPassword};                        

                        if (selectedItem != null)
                        {
                            await ExportImportLocalStorage.Export(exportFilePath, selectedItem.Entity, exportOptions);
                        }
                        else
                        {
                            // The second element of the bulk tuple is not needed for export and is
                            // discarded.
                            var (secrets, _) = await GetItemsForBulkCommand();
                            await ExportImportLocalStorage.Export(exportFilePath, secrets, exportOptions);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                await errorProcessingManager.ShowErrorMessageToUser(exception.Message);
                log.Error($"Error While Exporting item {exception}");
            }
        }

        public async void Import(ImportFileType importFileType)
        {
            try
            {
                // A selected folder is the target unless InCurrentFolder is set. Otherwise the
                // current Folder is used, and a null folder passes a null SecretFolder on.
                var folder = selectedItem is FolderViewModel && !InCurrentFolder
                    ? selectedItem as FolderViewModel
                    : Folder;

                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await ContentManager.ImportFile(folder?.SecretFolder, importFileType);
                }
            }
            catch (OperationCanceledException)
            {
                //Do nothing
            }
            catch (Exception exception)
            {
                await errorProcessingManager.ShowErrorMessageToUser(R.GetErrorMessageText(nameof(R.ImportRequestFailed)));
                log.Error($"Error While importing {exception}");
            }
        }

        public async void LaunchWebSite(SecretLauncher secretLauncher)
        {
            //Async void
            var secretServerSecretViewModel= selectedItem as SecretServerSecretViewModel;

            if (secretServerSecretViewModel == null)
            {
                throw new InvalidOperationException();
            }

            var secret = secretServerSecretViewModel.Secret as SecretServerSecret;

            // The launcher is set only for the duration of Connect and cleared afterwards so it
            // does not carry into later connections.
            secret.SelectedLauncher = secretLauncher;

            await Connect(secretServerSecretViewModel);

            secret.SelectedLauncher = null;
        }
    }
}
