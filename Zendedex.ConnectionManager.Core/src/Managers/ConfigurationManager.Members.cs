using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.Models.Messaging;
using System.Threading.Tasks;
using FluentValidation.Results;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;
using MvvmCross.Logging;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// The members the configuration manager's main piece reads under the names of another model
    /// (secure mode, a stored local-storage location, one connected server, a connection page),
    /// written on the local storage, the repositories provider and the server connection manager.
    /// </summary>
    internal partial class ConfigurationManager
    {
        // Results of the validation levels run on a server URL, by the level's description
        // (null when the level passed).
        private readonly Dictionary<string, ValidationResult> _validationResults = new Dictionary<string, ValidationResult>();

        // The connection the connection page gave (null when the user cancelled it).
        private ISecretServerConnection _connectionPage;

        private string LocalStorageFilePath => Path.Combine(_appSettings.AppDataFolder, _appSettings.LocalStorageFileName);

        /// <summary>
        /// Where the local storage lies: the location kept in the user settings, else the data folder
        /// when it holds a storage file; null when there is none.
        /// </summary>
        private string LocalStorageLocation =>
            _userSettingsProvider.UserSettings?.LocalStorageLocation
            ?? (File.Exists(LocalStorageFilePath) ? _appSettings.AppDataFolder : null);

        /// <summary>
        /// Encrypted mode: the local storage read last is kept under a master password (false while
        /// no storage file has been read).
        /// </summary>
        private bool EncryptedModeEnabled
        {
            get
            {
                try
                {
                    return _localStorage.DataFormatType == DataFormatType.Encrypted
                           || _localStorage.DataFormatType == DataFormatType.OldEncrypted;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The active repository when it is a secret-server repository.
        /// </summary>
        private SecretServerRepository ActiveSecretServer =>
            !string.IsNullOrEmpty(_repository.ActiveRepositoryId) && _repository.ContainsRepository(_repository.ActiveRepositoryId)
                ? _repository.GetRepository(_repository.ActiveRepositoryId) as SecretServerRepository
                : null;

        /// <summary>
        /// The server the app is connected to: the active secret-server repository while it is
        /// unlocked (unlocking opens its shared connection; a disconnect locks it again).
        /// </summary>
        private SecretServerRepository ConnectedSecretServer =>
            ActiveSecretServer is SecretServerRepository server && !server.IsLocked ? server : null;

        private bool IsConnectionEmpty => _connectionPage == null;

        /// <summary>
        /// Secure mode lives in the user settings: they are loaded before the mode is read.
        /// </summary>
        private Task SetSecureMode() => _localStorage.LoadUserSettings(_appSettings.AppDataFolder);

        /// <summary>
        /// The data folder is made when it is missing, so the settings and storage files can be
        /// written there.
        /// </summary>
        private Task ValidateDataLocationExists()
        {
            Directory.CreateDirectory(_appSettings.AppDataFolder);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the storage at the location (its format, and the user settings when they are not
        /// encrypted); a location with no readable storage fails.
        /// </summary>
        private async Task ValidateLocalStorageLocation(string location)
        {
            if (await _localStorage.Load(location).ConfigureAwait(false) == DataFormatType.Invalid)
            {
                throw new InvalidDataException($"No readable local storage in {location}");
            }
        }

        /// <summary>
        /// Applies a repository: it becomes the active one (without one the active repository stays).
        /// </summary>
        private async Task SetRepository(RepositorySettings repository)
        {
            if (repository != null)
            {
                await _repository.SetActiveRepositoryAsync(repository.DatabaseId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Whether the user settings file exists in the data folder.
        /// </summary>
        private Task<bool> GetExistsAsync() =>
            Task.FromResult(File.Exists(Path.Combine(_appSettings.AppDataFolder, _appSettings.AppSettingsFileName)));

        /// <summary>
        /// The secure-mode password is the master password of the encrypted local storage.
        /// </summary>
        private Task<bool> IsSecureModePasswordSet() => Task.FromResult(EncryptedModeEnabled);

        /// <summary>
        /// Whether a local storage file is kept in the data folder.
        /// </summary>
        private Task<bool> IsLocalStorageSet() => Task.FromResult(File.Exists(LocalStorageFilePath));

        /// <summary>
        /// Secure mode is the encrypted local storage: the create-storage dialog asks for the master
        /// password and encrypts the storage (told whether a storage file exists already).
        /// </summary>
        private Task<bool> EnableSecureMode() =>
            _navigationService.Navigate<CreateStorageDialogViewModel, bool, bool>(File.Exists(LocalStorageFilePath));

        private Task DisableSecureMode() => _localStorage.SwitchToUnencrypted();

        /// <summary>
        /// Connections must be encrypted when the HTTPS check of server URLs is on.
        /// </summary>
        private bool? CheckConnectionEncryptionRequired() => _appSettings.SSHttpsCheckEnabled;

        /// <summary>
        /// The user settings, loaded first when they are not yet.
        /// </summary>
        private async Task<UserSettings> LoadUserSettingsSecureAsync()
        {
            if (!_localStorage.AreSettingsLoaded)
            {
                await _localStorage.LoadUserSettings(_appSettings.AppDataFolder).ConfigureAwait(false);
            }

            return _userSettingsProvider.UserSettings;
        }

        /// <summary>
        /// Runs the checks of a validation level on a server URL and keeps the failed result under
        /// the level's description (null when it passed).
        /// </summary>
        private void RunValidation(ValidationLevel level, string url)
        {
            ValidationResult result = null;
            if (level == ValidationLevel.ConnectionHostName)
            {
                result = _validationService.Validate(new Host { ComputerName = RepositoryUtilities.GetUrlDomain(url) });
            }

            _validationResults[level.GetEnumDescription()] = result == null || result.IsValid ? null : result;
        }

        /// <summary>
        /// Connects the active secret-server repository: its shared connection (the connect dialog
        /// shows when it has none; a forced login prompt always shows it) is published and the
        /// repository unlocked. Without failOnDatabaseConnectionIssue a failed connect is logged and
        /// gives null.
        /// </summary>
        private async Task<ISecretServerConnection> Connect(bool forceLoginPromptOnAuthentication = false, bool failOnDatabaseConnectionIssue = false)
        {
            var server = ActiveSecretServer;
            if (server == null)
            {
                return null;
            }

            try
            {
                ISecretServerConnection connection;
                if (forceLoginPromptOnAuthentication)
                {
                    connection = await _secretServerConnectAssistance.CreateConnectionWithCustomerAssistance(server).ConfigureAwait(false);
                    await _secretServerConnectionManager.PublishConnection(server, connection).ConfigureAwait(false);
                }
                else
                {
                    connection = await _secretServerConnectionManager.GetSharedConnection(server).ConfigureAwait(false);
                }

                server.IsLocked = false;
                _repository.UpdateRepository(server);
                return connection;
            }
            catch (Exception ex) when (!failOnDatabaseConnectionIssue)
            {
                _logger.Error($"Could not connect to the repository: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Drops the connection of the connected server; the repository is locked again.
        /// </summary>
        private async Task DisconnectFromServer()
        {
            var server = ConnectedSecretServer;
            if (server == null)
            {
                return;
            }

            await _secretServerConnectionManager.UnpublishConnection(server).ConfigureAwait(false);
            server.IsLocked = true;
            _repository.UpdateRepository(server);
        }

        /// <summary>
        /// Shows the connection page (the server's login dialog) for the active secret-server
        /// repository; the connection it gives is published (none when the user cancels).
        /// </summary>
        private async Task ShowConnectionPage()
        {
            _connectionPage = null;
            var server = ActiveSecretServer;
            if (server == null)
            {
                return;
            }

            try
            {
                _connectionPage = await _secretServerConnectAssistance.CreateConnectionWithCustomerAssistance(server).ConfigureAwait(false);
                await _secretServerConnectionManager.PublishConnection(server, _connectionPage).ConfigureAwait(false);
            }
            catch (ConnectionCanceledByUserException)
            {
                _connectionPage = null;
            }
        }

        /// <summary>
        /// Goes on without the connection page: any connection still published for the server is
        /// dropped, so the next connect starts afresh.
        /// </summary>
        private async Task OverrideConnectionPage()
        {
            var server = ActiveSecretServer;
            if (server != null)
            {
                await _secretServerConnectionManager.UnpublishConnection(server).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Shows the connected repository's content: its unlocking is announced (the repository
        /// views connect to it on that message). Nothing is shown without a connection.
        /// </summary>
        private Task ShowConfigurationPage(ISecretServerConnection connection)
        {
            var server = ConnectedSecretServer;
            if (connection != null && server != null)
            {
                _mvxMessenger.Publish(new RepositoryUnlockedMessage(this, server.Id));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks a question in the notify dialog; true when the user confirms. The response is
        /// handed to onResponse first.
        /// </summary>
        private async Task<bool> ShowQuestionDialog(string message, Action<NotificationResponse> onResponse, string confirmButtonName)
        {
            var response = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest(null, null, message, null, confirmButtonName, "Cancel")).ConfigureAwait(false);
            onResponse(response);
            return response != null && response;
        }

        /// <summary>
        /// Whether the storage location lies in a folder a cloud client synchronizes.
        /// </summary>
        private Task<bool> CheckIfStorageLocationIsCloud(string location) => Task.FromResult(location.IsCloudLocation());
    }

    /// <summary>
    /// The helpers the configuration manager's other pieces call: the data folder and its storage,
    /// the configuration backup, the vault servers' settings and the scheduled tasks.
    /// </summary>
    internal partial class ConfigurationManager
    {
        // The zip archive of configuration files being imported.
        private readonly ConfigurationBackup Backup = new ConfigurationBackup();

        private const string ScheduledTasksFileName = "scheduler.dat";
        private const string ConfigurationBackupFileName = "configuration.zip";

        /// <summary>
        /// Locks the configuration (it waits for the user to unlock it) or unlocks it; the views
        /// are told the restrictions changed.
        /// </summary>
        private async Task LockConfiguration(bool locked)
        {
            if (locked)
            {
                _appSettings.ApplicationMode = ApplicationMode.UserLocked;
            }
            else
            {
                await UnlockConfiguration().ConfigureAwait(false);
            }

            _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
        }

        /// <summary>
        /// Opens the local storage Load found: a loaded (unencrypted) one is in use at once, an
        /// encrypted one asks for its master password, and without one the user chooses the
        /// application mode.
        /// </summary>
        private async Task LoadLocalStorage(bool isStartup)
        {
            if (_localStorage.IsLocalStorageLoaded)
            {
                _appSettings.ApplicationMode = ApplicationMode.Local;
                return;
            }

            if (EncryptedModeEnabled)
            {
                await LoginLocalStorage(false).ConfigureAwait(false);
            }
            else
            {
                await SelectApplicationMode(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Makes the data folder when it is missing and loads the user settings kept there.
        /// </summary>
        private async Task LoadConfigSettings(bool upgrade, bool isStartup)
        {
            Directory.CreateDirectory(_appSettings.AppDataFolder);
            await _localStorage.LoadUserSettings(_appSettings.AppDataFolder, upgrade).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks for a configuration backup (zip) and imports it into the data folder; the user is
        /// told when it is done.
        /// </summary>
        private async Task ImportSettings(bool notify)
        {
            var response = await _navigationService.Navigate<SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(
                new SelectFileRequest { FileExtensions = new List<string> { "zip" }, DefaultFileExtenison = "zip" }).ConfigureAwait(false);
            var file = response?.Files?.FirstOrDefault();
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            if (await ImportConfigurationAsync(file).ConfigureAwait(false) && notify)
            {
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new NotificationRequest(Path.GetFileName(file), _appSettings.AppDataFolder)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Writes the configuration files of the data folder into a zip backup in the folder the
        /// user chooses; the user is told where it lies.
        /// </summary>
        private async Task ExportSettings(bool notify)
        {
            var response = await _navigationService.Navigate<SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(
                new SelectFileRequest { IsSelectDirectories = true }).ConfigureAwait(false);
            var folder = response?.Files?.FirstOrDefault();
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            var backupFile = Path.Combine(folder, ConfigurationBackupFileName);
            await Task.Run(() => ConfigurationBackup.Create(backupFile, _appSettings.AppDataFolder, AllSettingsFiles)).ConfigureAwait(false);
            if (notify)
            {
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new NotificationRequest(ConfigurationBackupFileName, backupFile)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// (the file is a storage the app can switch to, the storage holds data to load): both are
        /// false when there is no file, the second also for an empty one.
        /// </summary>
        private Task<(bool, bool)> InspectExistingStorageAsync(string storageFilePath)
        {
            var exists = File.Exists(storageFilePath);
            return Task.FromResult((exists, exists && new FileInfo(storageFilePath).Length > 0));
        }

        /// <summary>
        /// Opens the data of the storage in the folder: an unencrypted one is loaded, an encrypted
        /// one asks for its master password.
        /// </summary>
        private async Task ImportLocalData(string directoryPath, bool isStartup)
        {
            await _localStorage.Load(directoryPath).ConfigureAwait(false);
            await LoadLocalStorage(isStartup).ConfigureAwait(false);
        }

        /// <summary>
        /// The application is ready: the views waiting for the local storage are released.
        /// </summary>
        private void EnableApplication()
        {
            _mvxMessenger.Publish(new LocalStorageLoadedMessage(this));
        }

        /// <summary>
        /// Creates the encrypted local storage through the create-storage dialog (a new one when the
        /// old vault is being deleted); once created the application is unlocked.
        /// </summary>
        private async Task CreateLocalStorage(bool deleting)
        {
            var created = await _navigationService.Navigate<CreateStorageDialogViewModel, bool, bool>(
                !deleting && File.Exists(LocalStorageFilePath)).ConfigureAwait(false);
            if (created)
            {
                _appSettings.ApplicationMode = ApplicationMode.Unlocked;
            }
        }

        /// <summary>
        /// Applies the stored settings of every vault-server repository again (the servers' own
        /// settings and the local saving of their credentials); with connect they are connected too.
        /// </summary>
        private async Task UpdateSecretServerConnectionAndApplySettings(bool connect)
        {
            foreach (var server in _repository.GetRepositories(SecretRepositoryType.SecretServer).OfType<SecretServerRepository>().ToList())
            {
                var updated = await _secretServerConnectAssistance.UpdateSecretServerConnectionAndApplySettings(server).ConfigureAwait(false);
                if (connect)
                {
                    await _secretServerConnectionManager.GetSharedConnection(updated).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// A data folder can be used when it can be made and written to; otherwise the user is told.
        /// </summary>
        private async Task<bool> ValidateDataFolderAsync(string dataFolder)
        {
            try
            {
                Directory.CreateDirectory(dataFolder);
                var probe = Path.Combine(dataFolder, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Data folder {dataFolder} cannot be used: {ex}");
                await _errorProcessingManager.ShowErrorMessageToUser(ex.Message).ConfigureAwait(false);
                return false;
            }
        }

        /// <summary>
        /// Makes the data folder when it is missing.
        /// </summary>
        private Task PrepareDataFolderAsync(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Command availability depends on the repositories: the views are told the configuration's
        /// restrictions changed.
        /// </summary>
        private void RaiseCanExecutedChanged()
        {
            _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
        }

        /// <summary>
        /// Reads the password-protected settings file of the scheduled tasks (encrypted for the
        /// user), lets update change them and writes them back.
        /// </summary>
        private async Task ReadPasswordProtectUserSettingsFile(Func<ScheduledUserSettings, Task<ScheduledUserSettings>> update)
        {
            var encryption = MvvmCross.Mvx.IoCProvider.Resolve<IEncryptionAlgorythm>();
            var file = Path.Combine(_appSettings.AppDataFolder, ScheduledTasksFileName);
            var settings = File.Exists(file)
                ? JsonConvert.DeserializeObject<ScheduledUserSettings>(encryption.Decrypt(File.ReadAllText(file)))
                : new ScheduledUserSettings();
            settings = await update(settings ?? new ScheduledUserSettings()).ConfigureAwait(false);
            File.WriteAllText(file, encryption.Encrypt(JsonConvert.SerializeObject(settings)));
        }
    }

    /// <summary>
    /// The user's scheduled tasks, kept in their own password-protected settings file.
    /// </summary>
    internal class ScheduledUserSettings
    {
        public List<UserScheduledTask> Scheduler { get; set; } = new List<UserScheduledTask>();
    }

    /// <summary>
    /// A zip archive of configuration files: opened, extracted into a folder and closed (import),
    /// or created from the files of a folder (export).
    /// </summary>
    internal class ConfigurationBackup
    {
        private ZipArchive _archive;

        public void Open(string backupFile)
        {
            _archive = ZipFile.OpenRead(backupFile);
        }

        /// <summary>
        /// Files of the archive replace those of the same name in the folder.
        /// </summary>
        public void Extract(string folder)
        {
            Directory.CreateDirectory(folder);
            foreach (var entry in _archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)))
            {
                entry.ExtractToFile(Path.Combine(folder, entry.Name), true);
            }
        }

        public void Close()
        {
            _archive?.Dispose();
            _archive = null;
        }

        /// <summary>
        /// Writes the named files the folder holds into a new archive (an old one is replaced).
        /// </summary>
        public static void Create(string backupFile, string folder, IEnumerable<string> fileNames)
        {
            if (File.Exists(backupFile))
            {
                File.Delete(backupFile);
            }

            using (var archive = ZipFile.Open(backupFile, ZipArchiveMode.Create))
            {
                foreach (var fileName in fileNames.Where(name => File.Exists(Path.Combine(folder, name))))
                {
                    archive.CreateEntryFromFile(Path.Combine(folder, fileName), fileName);
                }
            }
        }
    }
}
