/*
 * Carries out folder and secret operations on a local secret store. Each public operation runs its
 * work through CallServiceOnMainThread together with the app wait-state manager, and it builds on
 * inherited or partial helpers such as InflateFolder, InflateFullSecret, MoveItem, CopyItem and
 * DeleteSecret. Most operations that change stored content then persist it with UpdateSecretsFile
 * and usually return the UI home with RouteBackToHome. Batch move and copy handle items one at a
 * time and report a success and failure count as a pop-up through the error processing manager.
 * Imports hand backup and JSON files to the export/import storage and parse any other type as CSV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using Autofac;
using CsvHelper;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class LocalRepositoryContentManager : RepositoryContentManager
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ILifetimeScope _lifetime;
        private readonly IErrorProcessingManager _errorProcessingManager;
        private readonly IAppWaitStateManager _appWaitStateManager;
        private readonly IUserSettingsProvider _userSettings;
        private readonly IExternalStorageProvider _externalStorageProvider;
        /// <summary>
        /// Protected, so derived classes can use the same logger, which is created once per
        /// instance from the injected log provider.
        /// </summary>
        protected readonly IMvxLog Log;
        private readonly IExportImportLocalStorage _exportImportLocalStorage;
        private readonly ILocalization _localization;
        private readonly IMvxMessenger _messenger;
        private readonly IMapper _mapper;
        /// <summary>
        /// All dependencies are injected. Only the secret repositories provider goes to the base
        /// class; the rest are kept in the fields above for the operations below.
        /// </summary>
        public LocalRepositoryContentManager(IMapper mapper,
            ILifetimeScope lifetime,
            ISecretRepositoriesProvider sectetRepositoriesProvider,
            IMvxNavigationService navigationService,
            IAppWaitStateManager appWaitStateManager,
            IUserSettingsProvider userSettings,
            IExternalStorageProvider externalStorageProvider,
            IErrorProcessingManager errorProcessingManager,
            IExportImportLocalStorage exportImportLocalStorage,
            IMvxLogProvider logProvider,
            ILocalization localization,
            IMvxMessenger messenger) : base(sectetRepositoriesProvider)
        {
            _navigationService = navigationService;
            _lifetime = lifetime;
            _mapper = mapper;
            _errorProcessingManager = errorProcessingManager;
            _appWaitStateManager = appWaitStateManager;
            _userSettings = userSettings;
            _externalStorageProvider = externalStorageProvider;
            Log = logProvider.GetLogFor<LocalRepositoryContentManager>();
            _exportImportLocalStorage = exportImportLocalStorage;
            _localization = localization;
            _messenger = messenger;
        }

        /// <summary>
        /// This overload throws NotSupportedException on every call. Creation here goes through the
        /// CreateSecret overload that takes a Secret.
        /// </summary>
        public override Task<Secret> CreateSecret(SecretRepository repository, SecretFolder destinationFolder)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loads the secret's full content through InflateFullSecret while the wait-state manager
        /// is engaged. The id is logged before the load.
        /// </summary>
        public override async Task<Secret> LoadCredentialsToSecret(Secret secret)
        {
            return await CallServiceOnMainThread(async () =>
            {
                Log.Trace(@"Loading secret {SecretId}", secret.Id);

                return await InflateFullSecret(secret);
            }, _appWaitStateManager);
        }

        /// <summary>
        /// Returns null for an entity with no ParentFolderId, meaning it has no folder to inherit
        /// from. Otherwise it looks up the entity's repository by SecretRepositoryId and lets
        /// InflateParentCredentialsFolder find the folder that supplies the credentials.
        /// </summary>
        public override async Task<SecretFolder> GetParentCredentialsInheritedFrom(SecretRepositoryEntity entity)
        {
            return await CallServiceOnMainThread(async () =>
            {
                Log.Trace(@"Getting parent credentials from folder {SecretId}", entity.Id);
                if (entity.ParentFolderId != null)
                {
                    var rep = await GetRepository(entity.SecretRepositoryId);
                    return await InflateParentCredentialsFolder(rep, entity);
                }

                return null;
            }, _appWaitStateManager);
        }

        /// <summary>
        /// Creates the secret by copying it with a null first argument. Every failure is converted:
        /// a message containing the case-sensitive substring "Forbidden" becomes a
        /// ForbiddenOperationException, and anything else becomes an InteractiveAuthException. Both
        /// carry the secret and its model mapped through SecretMapper.
        /// </summary>
        public override async Task<Secret> CreateSecret(Secret secret)
        {
            return await CallServiceOnMainThread(async () =>
            {
                //attempt to create the secret, if there is an error sending the reqeust we throw an InteractiveAuthException so the 
                //UI will request 2fa credentials.
                try
                {
                    return await CopySecret(null, secret).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("Forbidden"))
                    {
                        throw new ForbiddenOperationException("Forbidden", secret, new SecretMapper(_mapper).MapToSecretModel(secret));
                    }

                    throw new InteractiveAuthException("CreateSecretFailed interactive auth needed", secret, new SecretMapper(_mapper).MapToSecretModel(secret));
                }
            }, _appWaitStateManager);
        }

        /// <summary>
        /// Goes through CreateSecret, so the failures seen here are already converted. A
        /// ForbiddenOperationException has the message "Forbidden" and is rethrown as a new
        /// ForbiddenOperationException without the mapped model. An InteractiveAuthException's
        /// message lacks "Forbidden", so it is wrapped again with this method's message.
        /// </summary>
        public override async Task<Secret> DuplicateSecret(Secret secret)
        {
            return await CallServiceOnMainThread(async () =>
            {
                //attempt to create the secret, if there is an error sending the reqeust we throw an InteractiveAuthException so the 
                //UI will request 2fa credentials.
                try
                {
                    Log.Trace(@"Duplicating secret {SecretId} in {SecretFolderId}", secret.Id, secret.ParentFolderId);

                    return await CreateSecret(secret).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("Forbidden"))
                    {
                        throw new ForbiddenOperationException("Forbidden", secret);
                    }
                    throw new InteractiveAuthException("Duplicate secret failed interactive auth needed", secret, new SecretMapper(_mapper).MapToSecretModel(secret));
                }
            }, _appWaitStateManager);
        }

        /// <summary>
        /// Each item is moved separately, so one failure is logged and counted without stopping the
        /// others. The moved entities are collected as MoveItem returns them.
        /// </summary>
        public override async Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            return await CallServiceOnMainThread(async () =>
            {
                var failedToMove = new List<SecretRepositoryEntity>();
                var successfullyMoved = new List<SecretRepositoryEntity>();
                foreach (var entity in items)
                {
                    try
                    {
                        successfullyMoved.Add(await MoveItem(entity, destinationFolder).ConfigureAwait(false));
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorException(@"Error occurred while moving entity {EntityId} at path {@Path}", ex, entity.Id, entity.FullPath);
                        failedToMove.Add(entity);
                    }
                }

                // Every item ends up in exactly one of the two lists, so this early exit happens
                // only for empty input. In that case nothing is saved, the UI stays where it is
                // and no pop-up appears.
                if (successfullyMoved.Count == 0 && failedToMove.Count <= 0) return Enumerable.Empty<SecretRepositoryEntity>();

                // For example, 3 items with one failure give "2 items were moved successfully", a
                // new line, then "1 items failed to move".
                var sb = new StringBuilder($"{successfullyMoved.Count} items were moved successfully{Environment.NewLine}");
                sb.Append($"{failedToMove.Count} items failed to move");

                // Storage is saved before the UI navigates home and the destination is reloaded,
                // so the reload reads the state after the move.
                await _exportImportLocalStorage.UpdateSecretsFile().ConfigureAwait(false);
                await RouteBackToHome().ConfigureAwait(false);

                //reload destination folder to account changes
                await InflateFolder(destinationFolder, reload: true).ConfigureAwait(false);

                // The summary is wrapped in a GenericException and shown as a pop-up even when
                // every item succeeded.
                await _errorProcessingManager.HandleException(new GenericException(sb.ToString()), showPopUp: true)
                    .ConfigureAwait(false);

                // The moved entries are returned as they are after the move; the failures are
                // only counted in the summary.
                return successfullyMoved;
            }, _appWaitStateManager);
        }

        /// <summary>
        /// Works the same way as MoveItems, using CopyItem, but does not reload the destination
        /// folder afterwards.
        /// </summary>
        public override async Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            return await CallServiceOnMainThread(async () =>
            {
                var failedToCopy = new List<SecretRepositoryEntity>();
                var successfullyCopied = new List<SecretRepositoryEntity>();
                foreach (var entity in items)
                {
                    try
                    {
                        successfullyCopied.Add(await CopyItem(entity, destinationFolder).ConfigureAwait(false));
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorException(@"Error occurred while moving entity {EntityId} at path {@Path}", ex, entity.Id, entity.FullPath);
                        failedToCopy.Add(entity);
                    }
                }

                // Only empty input reaches this exit. It returns without saving, navigating or
                // showing a pop-up.
                if (successfullyCopied.Count == 0 && failedToCopy.Count <= 0) return Enumerable.Empty<SecretRepositoryEntity>();

                var sb = new StringBuilder($"{successfullyCopied.Count} items were copied successfully{Environment.NewLine}");
                sb.Append($"{failedToCopy.Count} items failed to copy");
                
                await _exportImportLocalStorage.UpdateSecretsFile().ConfigureAwait(false);
                await RouteBackToHome().ConfigureAwait(false);

                // The count summary is shown as a pop-up in every non-empty case, including when
                // all copies succeeded.
                await _errorProcessingManager.HandleException(new GenericException(sb.ToString()), showPopUp: true)
                    .ConfigureAwait(false);

                return successfullyCopied;
            }, _appWaitStateManager);
        }

        /// <summary>
        /// Asks for confirmation first and deletes nothing unless the dialog returns true. Items
        /// are then deleted one by one. A failure on one item is handled and logged, and the loop
        /// goes on to the next item.
        /// </summary>
        public override async Task DeleteItems(IEnumerable<SecretRepositoryEntity> items)
        {
            await CallServiceOnMainThread(async () =>
            {
                var request = ConfirmationRequest(items.ToList());
                var result = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(request);

                //if we didn't cancel
                if (result)
                {
                    // Set only after a secret is deleted successfully. Deleting only folders skips
                    // the save and the navigation home below.
                    var fileToDelete = false;
                    foreach (var secretRepositoryEntity in items)
                    {
                        try
                        {
                            if (secretRepositoryEntity is SecretFolder folder)
                            {
                                await DeleteFolder(folder).ConfigureAwait(false); ;
                                // Other views are told about the removed folder by repository id
                                // and folder id.
                                _messenger.Publish(new Messages.ExplorerFolderDeletedMessage(this, folder.SecretRepositoryId, folder.Id));
                            }
                            else
                            {
                                await DeleteSecret((Secret)secretRepositoryEntity).ConfigureAwait(false);
                                fileToDelete = true;
                            }
                        }
                        catch (InteractiveAuthException ex)
                        {
                            // Authentication failures are shown to the user as a pop-up. Other
                            // exceptions are passed on with showPopUp false.
                            await _errorProcessingManager.HandleException(ex, showPopUp: true);
                            Log.ErrorException("InteractiveAuthException deleting item", ex);
                        }
                        catch (Exception ex)
                        {
                            await _errorProcessingManager.HandleException(ex, false);
                            Log.ErrorException("generic exception deleting item", ex);
                        }
                    }

                    if (fileToDelete)
                    {
                        await _exportImportLocalStorage.UpdateSecretsFile().ConfigureAwait(false);
                        await RouteBackToHome().ConfigureAwait(false);
                    }
                }
            }, _appWaitStateManager);
        }

        /// <summary>
        /// First() throws on an empty list, so callers must pass at least one item. With several
        /// items, or a single secret, the title uses DeleteSecretFolderItem; a single folder uses
        /// DeleteFolder.
        /// </summary>
        private NotificationRequest ConfirmationRequest(List<SecretRepositoryEntity> items)
        {
            var firstItem = items.First();
            var isMultipleItems = items.Count > 1;

            var title = isMultipleItems ? _localization["DeleteSecretFolderItem"] : firstItem is Secret ? _localization["DeleteSecretFolderItem"] : _localization["DeleteFolder"];
            // With several items the content lists up to 10 full paths, one per line. Past 10
            // items, the localStorageMaxDeleteItem text is added, so 12 items show 10 paths and
            // that note. A single secret shows its name and a single folder its full path.
            var content = isMultipleItems ?
                string.Join(Environment.NewLine, items.Take(10).Select(u => $"{u.FullPath}"))
                + (items.Count > 10 ? _localization["localStorageMaxDeleteItem"] : "") 
                : firstItem is Secret ? firstItem.Name : firstItem.FullPath;
            return new ConfirmationRequest(title, content, _localization["DeleteSecretFolder"]);
        }

        /// <summary>
        /// Reloads the given folder with its secrets shown, under the wait state.
        /// </summary>
        private async Task<SecretFolder> InflateCreatedFolder(SecretFolder folder)
        {
            return await CallServiceOnMainThread(async () =>
            {
                Log.Trace(@"Creating folder");

                return await InflateFolder(folder, showSecrets: true);
            }, _appWaitStateManager);
        }

        /// <summary>
        /// Reloads the folder from storage and rejects the rename if a child folder, or a sibling
        /// other than the folder itself, has the same name compared case-insensitively. Renaming to
        /// "Work" beside a sibling named "work" throws GenericException("SaveFolderFailedMessage").
        /// </summary>
        public override async Task<SecretFolder> EditFolder(SecretFolder folder)
        {
            return await CallServiceOnMainThread(async () =>
            {
                Log.Trace(@"Editing folder {SecretFolderId}", folder.Id);

                //get full folder
                var updatedFolder = await InflateFolder(folder);

                var childLocalStorageFolders = await ChildFolders(updatedFolder);
                var childLocalStorageSecrets = await ChildSecrets(updatedFolder);

                // The null check allows a folder whose child folder list could not be produced. In
                // that case only siblings are compared.
                var duplicateFolderNames = childLocalStorageFolders != null && childLocalStorageFolders.Any(g => g.Name.ToLower() == folder.Name.ToLower());
                var duplicateFolderName = (await SiblingFolders(updatedFolder))
                                             .Any(b => b.Id != updatedFolder.Id && b.Name.ToLower() == folder.Name.ToLower());

                if (duplicateFolderNames || duplicateFolderName)
                {
                    throw new GenericException("SaveFolderFailedMessage");
                }

                //update locally
                updatedFolder.Name = folder.Name;

                // The new name is set on the reloaded object first, and this save writes it out.
                // The folder is then reloaded with its secrets for the caller.
                await _exportImportLocalStorage.UpdateSecretsFile().ConfigureAwait(false);

                return await InflateFolder(updatedFolder, showSecrets: true);

            }, _appWaitStateManager);
        }

        /// <summary>
        /// Refreshes each item from persisted storage inside the wait state. The same object
        /// references are then handed to EditSecretsAsync outside that wrapper, and the edited list
        /// keeps the input order.
        /// </summary>
        public override async Task<List<SecretRepositoryEntity>> EditItems(List<SecretRepositoryEntity> items)
        {
            // The items read again from the storage are edited in their dialogs and saved.
            return await EditSecretsAsync(await CallServiceOnMainThread(async () =>
            {
                var editedItems = new List<SecretRepositoryEntity>();
                //inflate full folders to copy over role/user permissions
                foreach (var entity in items)
                {
                    if (entity is SecretFolder folder)
                    {
                        //inflate from persisted local storage
                        var updatedFolder = await InflateFolder(folder);
                        // Only credentials are copied onto the caller's folder object, so
                        // references held elsewhere see the stored values.
                        folder.Credentials = updatedFolder.Credentials;
                    }
                    else
                    {
                        // Entities that are not folders are cast to Secret, so any other subtype
                        // would throw here.
                        var secret = (Secret)entity;
                        //inflate from persisted local storage
                        var updatedItem = await InflateFullSecret(secret);

                        //update by reference
                        secret.Credentials = updatedItem.Credentials;
                        // For secrets both credentials and name are taken from storage, which
                        // replaces any unsaved name on the caller's object.
                        secret.Name = updatedItem.Name;
                    }

                    editedItems.Add(entity);
                }

                return editedItems;
            }, _appWaitStateManager));
        }


        public override async Task ImportFile(SecretFolder target, ImportFileType type)
        {
            await CallServiceOnMainThread(async () =>
            {
                Log.Trace(@"Editing folder {SecretFolderId}", target?.Id);

                // A backup or the program's own file (as the export writes it) is imported from the
                // chosen file into the target folder, and the tree reads the folders again; any
                // other type is parsed as CSV.
                if (type == ImportFileType.BackUp || type == ImportFileType.Json)
                {
                    // The user picks the file here. The export/import storage then merges it into
                    // the target folder, and the whole folder tree is rebuilt so the imported
                    // content appears.
                    var file = await SelectFileToReadAsync(type).ConfigureAwait(false);
                    //import file
                    Log.Trace(@"Importing backup file");
                    await _exportImportLocalStorage.Import(file, target).ConfigureAwait(false);
                    await BuildRootRootAndSetRootFolder();
                    await RouteBackToHome().ConfigureAwait(false);
                    Log.Trace(@"Importing backup file successful");
                }
                else
                {
                    //build a stream reader to read in the file to import
                    var reader = new StreamReader(await OpenFileForReadAsync(type).ConfigureAwait(false));
                    //get secrets from csv
                    using (var csv = new CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // CsvHelper reads records lazily, so parsing happens while ImportCsv walks
                        // this sequence, which must stay inside the using block.
                        var records = csv.GetRecords<dynamic>();

                        //import csv
                        var csvImportedSecrets = await ImportCsv(target, records).ConfigureAwait(false);

                        //log how many secrets parsed
                        Log.Info(@"Importing csv, total secrets: {SecretCount}, successful: {SuccessfullCount}", csvImportedSecrets.Count, csvImportedSecrets.Count(g => g.Value));

                        // Storage is saved before the result is checked, so any partly imported
                        // secrets are kept even if the method then throws.
                        await _exportImportLocalStorage.UpdateSecretsFile().ConfigureAwait(false);

                        //if any succeeded
                        if (csvImportedSecrets.Any(g => g.Value))
                        {
                            await BuildRootRootAndSetRootFolder();
                            await RouteBackToHome().ConfigureAwait(false);
                        }
                        else
                        {
                            //figure out why it didn't import
                            var failedToParse = csvImportedSecrets.Where(g => !g.Value).Select(g => g.Key).ToList();
                            // Reached only when no record succeeded. The message joins the
                            // localized text, the number of failures and at most 10 failed keys.
                            // For 25 failures, it shows 25 and the first 10 keys.
                            throw new Exception(_localization["CSVfailedToParse"] + failedToParse.Count + "\n" + string.Join("\n", failedToParse.Take(10)));
                        }
                    }
                }
            }, _appWaitStateManager);
        }
    }
}
