/*
 * Imports secrets from an external storage into a folder, then reports the outcome, and lets the
 * user create a new RDP or SSH secret through a dialog. Import reads all storage content first and
 * passes the entities to the import service. It uses the result to publish a completion message,
 * optionally write reports, and show a summary dialog, in that order. CreateSecret picks a create
 * dialog by secret type and returns the secret that dialog produced. Both methods rely on shared
 * injected services for navigation and messaging.
 */
using MvvmCross.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class LocalRepositoryContentManager
    {
        public async Task Import<T>(SecretFolder folder,
                T settings,
                string path,
                CsvFile defaultsFile = null,
                IImportReportsProvider reportsProvider = null)
            where T : StorageSettings
        {
            //open
            IExternalStorageContent set1 = null;
            // The storage is opened and disposed within this statement, so all content is read
            // into memory before importing and the storage is closed even if reading throws.
            using (var storage = _secretStorageAdapter.OpenStorage<T>(settings))
                set1 = await storage.ReadAllContent();

            // Entities are cast to Secret and handed to the import service with the target folder;
            // its result supplies the entities, counts and report paths used by every later step.
            var result = await _importService.Import(set1.Entities.Cast<Secret>(),
                null,
                folder,
                false);

            // The message is published only when at least one record converted; its repository id
            // comes from the first converted entity, and the folder id is null when no folder was
            // given.
            if(result.SuccessConvertedRecordsCount > 0)
            {
                //notify on imported
                var message = new ImportCompletedMessage(this, 
                    result.Entities.FirstOrDefault().SecretRepositoryId,
                    folder?.Id,
                    result.Entities);

                _messenger.Publish(message);
            }


            if(reportsProvider != null)
            {
                try //Won't let reports cancel the whole operation
                {
                    // The defaults report is written before the failed-import report; if the first
                    // throws, the second is skipped, the error is shown and logged, and the
                    // summary dialog still opens.
                    await reportsProvider.CreateDefaultsReport(path, defaultsFile, set1, result).ConfigureAwait(false);
                    await reportsProvider.CreateFailedImportReport(path, defaultsFile, set1, result).ConfigureAwait(false);
                }
                catch(Exception ex)
                {
                    await _dialogService.ShowErrorMessageToUser(_textProvider.GetErrorMessageText(Constants.Errors.UnableToCreateReports));
                    _logger.Error($"Unable to generate reports: {ex}");
                }
            }

            // Failures are counted at both stages: records storage could not convert plus records
            // the import rejected, e.g. 2 unreadable rows and 3 rejected secrets give a
            // FailedCount of 5.
            var numOfFailToConvert = set1.FailedToConvertRecordsCount + result.FailedToConvertRecordsCount;

            var dialogRequest = new ImportNotifyDialogRequest
            {
                PathToDefaults = result.PathToDefaults,
                PathToFailed = result.PathToFailed,
                SuccessCount = result.SuccessConvertedRecordsCount,
                FailedCount = numOfFailToConvert
            };

            // The summary dialog is awaited, so Import completes only after it closes; its bool
            // result is not used.
            await _navigationService.Navigate<ImportNotifyDialogViewModel, ImportNotifyDialogRequest, bool>(dialogRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the create dialog matching the secret's type, passing the current user settings
        /// and parent folder; types other than Rdp and Ssh throw NotSupportedException.
        /// </summary>
        public async Task<Secret> CreateSecret(Secret secret, SecretFolder parentFolder)
        {
            var userSettings = _sessionService.UserSettings;

            Secret createdSecret = null;

            switch (secret.Type)
            {
                case SecretType.Rdp:
                    {
                        var dialogResponse = await _navigationService.Navigate<CreateRdpSecretDialogViewModel, RdpSecretRequest, RdpSecretResponse>(new RdpSecretRequest
                        {
                            Secret = secret as RdpSecret,
                            UserSettings = userSettings,
                            ParentFolder = parentFolder
                        }).ConfigureAwait(false);

                        if (dialogResponse.Result)
                        {
                            createdSecret = dialogResponse.Secret;
                        }

                        break;
                    }

                case SecretType.Ssh:
                    {
                        var dialogResponse = await _navigationService.Navigate<CreateSshSecretDialogViewModel, SshSecretRequest, SshSecretResponse>(new SshSecretRequest
                        {
                            Secret = secret as SshSecret,
                            UserSettings = userSettings,
                            ParentFolder = parentFolder
                        }).ConfigureAwait(false);

                        if (dialogResponse.Result)
                        {
                            createdSecret = dialogResponse.Secret;
                        }

                        break;
                    }

                default:
                    throw new NotSupportedException();
            }

            // A dialog whose Result is false leaves createdSecret null, so cancellation surfaces
            // as an exception rather than a null return.
            if(createdSecret == null)
            {
                throw new OperationCanceledException();
            }

            return createdSecret;
        }

    }
}
