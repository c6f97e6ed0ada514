/*
 * Imports external files into a secret folder by two routes, each opening a file-selection dialog
 * through the navigation service and turning a declined dialog into an OperationCanceledException.
 * The RdcMan route wraps the selected files in an RdcManFile and passes them to CreateFolderImport
 * with a report provider looked up for CsvFile. The CSV route imports through local storage and
 * publishes ImportCompletedMessage when any record converts. It then writes a failed-import report
 * and shows a summary dialog. Both routes take only the first selected file as the import source.
 */
using A;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Import;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;
namespace Zendedex.ConnectionManager.Core.Managers
{
internal partial class LocalRepositoryContentManager
{
      /// <summary>
      /// Every selected file is stored in file.Files, but only response.Files[0] is passed to
      /// CreateFolderImport as the source.
      /// </summary>
      private async Task ImportRdcManFileAsync(SecretFolder folder)
      {
            SelectFileRequest request = new SelectFileRequest { FileExtensions = new List<string> { c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(15151), c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(14185) }, DefaultFileExtenison = c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(15151) };
            SelectFileResponse response = await _navigationService.Navigate<SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(request);
            // Cancelling throws instead of returning, so callers must catch
            // OperationCanceledException to tell a user cancel apart from a completed import.
            if (!response.Result)
            {
                  throw new OperationCanceledException();
            }
            RdcManFile file = new RdcManFile();
            file.Files = response.Files;
            // The report provider is looked up by the CsvFile type, the same lookup the CSV route
            // uses, with a null argument.
            IImportReportsProvider reportsProvider = _externalStorageProvider.FindReportForImport<CsvFile>(null);
            await CreateFolderImport<RdcManFile>(folder, file, response.Files[0], null, reportsProvider).ConfigureAwait(false);
      }
      private async Task ImportCsvFileAsync(SecretFolder folder)
      {
            SelectFileRequest request = new SelectFileRequest { FileExtensions = new List<string> { c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(15043), c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(14185) }, DefaultFileExtenison = c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(15043), TextFieldLabel = c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(21754), ActionButtonTitle = c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(21754) };
            SelectFileResponse response = await _navigationService.Navigate<SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(request);
            if (!response.Result)
            {
                  throw new OperationCanceledException();
            }
            // The folder may be null, which is why folder?.Id is used below.
            ImportResult result = await _exportImportLocalStorage.Import(response.Files[0], folder, null).ConfigureAwait(false);
            // Listeners are notified only when at least one record converted, and the repository
            // id comes from the first converted entity.
            if (result.SuccessConvertedRecordsCount > 0)
            {
                  ImportCompletedMessage message = new ImportCompletedMessage(this, result.Entities.FirstOrDefault().SecretRepositoryId, folder?.Id, result.Entities);
                  _messenger.Publish<ImportCompletedMessage>(message);
            }
            IImportReportsProvider reportsProvider = _externalStorageProvider.FindReportForImport<CsvFile>(null);
            // A failure while writing the report does not stop the import, because the error is
            // shown to the user and logged and the summary dialog still opens.
            try
            {
                  await reportsProvider.CreateFailedImportReport(response.Files[0], (CsvFile)null, (IExternalStorageContent)null, result);
            }
            catch (Exception ex)
            {
                  await _errorProcessingManager.ShowErrorMessageToUser(_localization.GetErrorMessageText(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(21767)));
                  Log.Error(string.Format(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(21828), ex));
            }
            // The dialog reports success and failure counts and the report paths from the import
            // result, and its bool answer is ignored.
            ImportNotifyDialogRequest notifyRequest = new ImportNotifyDialogRequest { PathToDefaults = result.PathToDefaults, PathToFailed = result.PathToFailed, SuccessCount = result.SuccessConvertedRecordsCount, FailedCount = result.FailedToConvertRecordsCount };
            await _navigationService.Navigate<ImportNotifyDialogViewModel, ImportNotifyDialogRequest, bool>(notifyRequest).ConfigureAwait(false);
      }
}
}
