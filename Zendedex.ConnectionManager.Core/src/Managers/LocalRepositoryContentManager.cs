/*
 * Provides LocalRepositoryContentManager with helpers over secret repositories: reading, moving,
 * copying and deleting folders and secrets, importing CSV rows as connections, and asking the user
 * for an import file. Nearly every operation first gets a repository adapter from
 * SecretRepositoriesProvider for the entity's SecretRepositoryId, then makes one or two calls on
 * it. Explorer refreshes are requested by publishing messages on the messenger. Many members are
 * alternative names that return the class's fields, so differently named call sites share one set
 * of dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// The local repository content manager (ILocalRepositoryContentManager). Its pieces were written
    /// as LocalStorageManager, FolderActionsManager, SecretRepositoryManager and SecretService; each piece's own name for a dependency is pointed here at the class's field.
    /// </summary>
    internal partial class LocalRepositoryContentManager
    {
        // FolderActionsManager / SecretRepositoryManager / SecretService names
        private ISecretRepositoriesProvider RepositoryManager => SecretRepositoriesProvider;
        /// <summary>
        /// RepositoryAdapterFactory and repositoryFactory, like RepositoryManager, return
        /// SecretRepositoriesProvider itself and build nothing new.
        /// </summary>
        private ISecretRepositoriesProvider RepositoryAdapterFactory => SecretRepositoriesProvider;
        private ISecretRepositoriesProvider repositoryFactory => SecretRepositoriesProvider;
        private IMvxNavigationService NavigationService => _navigationService;
        private IMvxMessenger Messenger => _messenger;
        private IMvxMessenger messenger => _messenger;
        private IExternalStorageProvider _secretStorageAdapter => _externalStorageProvider;
        private IExportImportLocalStorage _importService => _exportImportLocalStorage;
        private IErrorProcessingManager _dialogService => _errorProcessingManager;
        private ILocalization _textProvider => _localization;
        /// <summary>
        /// _logger works the other way round: it returns the Log member rather than a field.
        /// </summary>
        private IMvxLog _logger => Log;
        private IUserSettingsProvider _sessionService => _userSettings;
        private IAppWaitStateManager WaitStateManager => _appWaitStateManager;

        // EditSecretsAsync's names (its left-out SecretViewModel's)
        private ISecretRepositoriesProvider _secretRepositoryProvider => SecretRepositoriesProvider;
        private IUserSettingsProvider _appSession => _userSettings;
        private IMvxMessenger _messengerService => _messenger;

        // SecretsView / SecretRepositoryAdapter names
        private IExternalStorageProvider _importReportsService => _externalStorageProvider;
        private IMvxNavigationService _userNavigation => _navigationService;
        private IAppWaitStateManager _applicationState => _appWaitStateManager;
        private ISecretRepositoriesProvider _factory => SecretRepositoriesProvider;

        /// <summary>
        /// Passes every argument on to Import unchanged. T must be a StorageSettings type, and
        /// defaultsFile and reportsProvider default to null.
        /// </summary>
        private Task CreateFolderImport<T>(SecretFolder folder, T settings, string path, CsvFile defaultsFile = null, IImportReportsProvider reportsProvider = null)
            where T : StorageSettings
            => Import(folder, settings, path, defaultsFile, reportsProvider);

        /// <summary>
        /// Builds the delete prompt for the selected items by handing the same list to
        /// ConfirmationRequest.
        /// </summary>
        private Dialogs.Interactions.NotificationRequest CreateDeleteNotificationRequest(List<SecretRepositoryEntity> items) => ConfirmationRequest(items);

        // BeyondTrust and 1Password exports are CSV files read through the CSV import dialog's column mapping, like KeePassXC's.
        private Task ImportBeyondTrustCsv(SecretFolder folder) => ImportKeepassXcCsv(folder);

        private Task Import1PasswordCsv(SecretFolder folder) => ImportKeepassXcCsv(folder);

        /// <summary>
        /// Looks up the key with the class name as the text group, so every caller in this class
        /// reads from the same group.
        /// </summary>
        private string Localize(string key) => _localization.GetText(nameof(LocalRepositoryContentManager), key);

        /// <summary>
        /// Runs a content operation inside the application's wait state.
        /// </summary>
        private async Task<T> CallServiceOnMainThread<T>(Func<Task<T>> service, IAppWaitStateManager appWaitStateManager)
        {
            // The wait state is entered before the service runs and disposed when the block exits,
            // even if the service throws, so the busy state never outlasts the call.
            // ConfigureAwait(false) lets the code after each await resume on any thread.
            using (await AppWaitState.CreateWaitState(appWaitStateManager).ConfigureAwait(false))
            {
                return await service().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The same as the generic overload, for operations that return no result.
        /// </summary>
        private async Task CallServiceOnMainThread(Func<Task> service, IAppWaitStateManager appWaitStateManager)
        {
            using (await AppWaitState.CreateWaitState(appWaitStateManager).ConfigureAwait(false))
            {
                await service().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Shows the local repository's root again after its content changed (the explorer reloads it).
        /// </summary>
        private Task RouteBackToHome()
        {
            // Publishes a folder-selected message for the local repository with a null folder and
            // both flags true. The returned task is already complete and does not wait for any
            // subscriber's work.
            _messenger.Publish(new Messages.RepositoryFolderSelectedMessage(this, _exportImportLocalStorage.LocalRepositoryId, null, true, true));
            return Task.CompletedTask;
        }

        /// <summary>Has the repository tree read the local repository's folders again.</summary>
        private Task BuildRootRootAndSetRootFolder()
        {
            // Follows the same pattern: an ExplorerFolderRefreshedMessage for the local repository
            // with a null folder, returned as an already-completed task.
            _messenger.Publish(new Messages.ExplorerFolderRefreshedMessage(this, _exportImportLocalStorage.LocalRepositoryId, null));
            return Task.CompletedTask;
        }

        private Task<SecretRepository> GetRepository(string repositoryId)
        {
            // Wraps the provider's synchronous lookup in a finished task, so whatever the provider
            // returns, including null, comes back unchanged.
            return Task.FromResult(SecretRepositoriesProvider.GetRepository(repositoryId));
        }

        /// <summary>
        /// Reads the secret again from its repository, with the credentials it resolves to.
        /// </summary>
        private async Task<Secret> InflateFullSecret(Secret secret)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(secret.SecretRepositoryId).ConfigureAwait(false);
            // If the adapter returns null for the id, the secret passed in is used instead. Its
            // Credentials are then replaced in either case.
            var fullSecret = await adapter.GetSecret(secret.Id).ConfigureAwait(false) ?? secret;
            fullSecret.Credentials = await GetSecretEntityCredentialsAsync(adapter, fullSecret).ConfigureAwait(false);
            return fullSecret;
        }

        private async Task<SecretFolder> InflateParentCredentialsFolder(SecretRepository repository, SecretRepositoryEntity folder)
        {
            // The repository argument may be null; in that case the folder's own
            // SecretRepositoryId picks the adapter.
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(repository?.Id ?? folder.SecretRepositoryId).ConfigureAwait(false);
            return await GetSecretFolderEntityCredentialsAsync(adapter, folder).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the folder again from its repository (reload: after the repository's folder cache is refreshed).
        /// </summary>
        private async Task<SecretFolder> InflateFolder(SecretFolder folder, bool showSecrets = false, bool reload = false)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);
            // With reload set, the adapter's folder cache is refreshed before the lookup, so the
            // folder is read from fresh data. If the lookup returns null, the folder passed in is
            // returned.
            if (reload)
                await adapter.RefreshFoldersCache().ConfigureAwait(false);
            return await adapter.GetFolder(folder.Id).ConfigureAwait(false) ?? folder;
        }

        private async Task<List<SecretFolder>> ChildFolders(SecretFolder folder)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);
            // A null result from the adapter becomes an empty list, so callers can iterate without
            // checking for null.
            return (await adapter.GetChildFolders(folder).ConfigureAwait(false) ?? Enumerable.Empty<SecretFolder>()).ToList();
        }

        private async Task<List<Secret>> ChildSecrets(SecretFolder folder)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);
            // Like ChildFolders: a null result from the adapter becomes an empty list of secrets.
            return (await adapter.GetChildSecrets(folder).ConfigureAwait(false) ?? Enumerable.Empty<Secret>()).ToList();
        }

        /// <summary>The folders beside this one (under its parent, or at the repository root).</summary>
        private async Task<List<SecretFolder>> SiblingFolders(SecretFolder folder)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);
            // A folder without a ParentFolderId is read as a root folder. If the parent id is set
            // but GetFolder returns null, parent is also null and the repository's root folders
            // are returned instead.
            var parent = folder.ParentFolderId != null ? await adapter.GetFolder(folder.ParentFolderId).ConfigureAwait(false) : null;
            var siblings = parent != null ? await adapter.GetChildFolders(parent).ConfigureAwait(false) : await adapter.GetChildFolders().ConfigureAwait(false);
            return (siblings ?? Enumerable.Empty<SecretFolder>()).ToList();
        }

        /// <summary>
        /// Asks the user for the file to import (a backup or the program's own file, else a CSV
        /// file) and opens it for reading; cancelling the dialog cancels the import.
        /// </summary>
        private async Task<System.IO.Stream> OpenFileForReadAsync(Common.Constants.ImportFileType type) =>
            System.IO.File.OpenRead(await SelectFileToReadAsync(type).ConfigureAwait(false));

        private async Task<string> SelectFileToReadAsync(Common.Constants.ImportFileType type)
        {
            // BackUp and Json both ask for .json; every other type asks for .csv.
            var extension = type == Common.Constants.ImportFileType.BackUp || type == Common.Constants.ImportFileType.Json ? ".json" : ".csv";
            var response = await _navigationService.Navigate<Dialogs.ViewModels.SelectFileDialogViewModel, Dialogs.Interactions.SelectFileRequest, Dialogs.Interactions.SelectFileResponse>(
                new Dialogs.Interactions.SelectFileRequest { FileExtensions = new List<string> { extension }, DefaultFileExtenison = extension }).ConfigureAwait(false);
            // A null response, a false Result, or an empty file list throws
            // OperationCanceledException. If several files are chosen, only the first is used.
            if (response == null || !response.Result || response.Files == null || response.Files.Count == 0)
                throw new OperationCanceledException();
            return response.Files[0];
        }

        /// <summary>
        /// Adds one connection per CSV row to the target folder: an SSH connection when the row's
        /// type says SSH, a remote desktop connection otherwise. Gives, per row (by its name), whether
        /// it was added.
        /// </summary>
        private async Task<Dictionary<string, bool>> ImportCsv(SecretFolder target, IEnumerable<dynamic> records)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(target.SecretRepositoryId).ConfigureAwait(false);
            var results = new Dictionary<string, bool>();
            var row = 0;
            // Each dynamic record is cast to IDictionary<string, object>. The row counter starts
            // at 1 and counts every record, including ones that fail.
            foreach (IDictionary<string, object> record in records)
            {
                row++;
                // Field tries each column name in order, matching keys case-insensitively after
                // trimming them, and returns the first non-blank string value, trimmed, or null.
                // For example, with Name empty and SecretName " Web01 ", Field("Name",
                // "SecretName") gives "Web01". Values that are not strings count as missing.
                string Field(params string[] names) => names
                    .Select(n => record.FirstOrDefault(p => string.Equals(p.Key?.Trim(), n, StringComparison.OrdinalIgnoreCase)).Value as string)
                    .FirstOrDefault(v => !string.IsNullOrWhiteSpace(v))?.Trim();

                // A row with no name is keyed by its position, for example "Row 3" for the third
                // record. Rows that share a name overwrite each other's entry in the results, so
                // the last one wins.
                var name = Field("Name", "SecretName") ?? $"Row {row}";
                var host = Field("ComputerName", "Server", "Host", "Machine");
                // Only a Type or SecretType of SSH, in any letter case, produces an SSH secret; a
                // missing or different type produces a remote desktop secret.
                var isSsh = string.Equals(Field("Type", "SecretType"), "SSH", StringComparison.OrdinalIgnoreCase);
                try
                {
                    // A row without a host is logged and recorded as false, and the loop moves on
                    // to the next row.
                    if (string.IsNullOrEmpty(host))
                        throw new FormatException("The row has no host.");

                    // Domain is read only for remote desktop secrets; SSH secrets take only the
                    // host, port, user name and password.
                    Secret secret = isSsh
                        ? (Secret)new SshSecret { ComputerName = host, Port = Field("Port"), UserName = Field("UserName", "Username", "User"), Password = Field("Password") }
                        : new RdpSecret { ComputerName = host, Port = Field("Port"), UserName = Field("UserName", "Username", "User"), Password = Field("Password"), Domain = Field("Domain") };
                    secret.Name = name;
                    secret.SecretRepositoryId = target.SecretRepositoryId;
                    secret.ParentFolderId = target.Id;
                    // Each row is created on its own, so rows saved before a failing row stay
                    // saved.
                    await adapter.CreateSecret(secret).ConfigureAwait(false);
                    results[name] = true;
                }
                catch (Exception ex)
                {
                    Log.ErrorException($"CSV row {row} could not be imported", ex);
                    results[name] = false;
                }
            }

            return results;
        }

        private async Task<SecretRepositoryEntity> MoveItem(SecretRepositoryEntity entity, SecretFolder destinationFolder)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(entity.SecretRepositoryId).ConfigureAwait(false);
            // Folders and secrets go to different adapter calls. Any entity that is not a
            // SecretFolder is cast to Secret, and the cast throws InvalidCastException for any
            // other type.
            if (entity is SecretFolder folder)
                return await adapter.MoveFolder(destinationFolder, folder).ConfigureAwait(false);
            else
                return await adapter.MoveSecret(destinationFolder, (Secret)entity).ConfigureAwait(false);
        }

        private async Task<SecretRepositoryEntity> CopyItem(SecretRepositoryEntity entity, SecretFolder destinationFolder)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(entity.SecretRepositoryId).ConfigureAwait(false);
            // Uses the same dispatch as MoveItem, through the adapter of the source entity's
            // repository.
            if (entity is SecretFolder folder)
                return await adapter.CopyFolder(destinationFolder, folder).ConfigureAwait(false);
            else
                return await adapter.CopySecret(destinationFolder, (Secret)entity).ConfigureAwait(false);
        }

        private async Task DeleteFolder(SecretFolder folder)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);
            // Uses the adapter of the folder's own repository. What happens to the folder's
            // contents is decided by the adapter.
            await adapter.DeleteFolder(folder).ConfigureAwait(false);
        }

        private async Task DeleteSecret(Secret secret)
        {
            var adapter = await SecretRepositoriesProvider.CreateRepositoryAdapter(secret.SecretRepositoryId).ConfigureAwait(false);
            await adapter.DeleteSecret(secret).ConfigureAwait(false);
        }
    }
}
