/*
 * Coordinates opening, creating, converting and closing the app's local data file and its
 * companion user settings file inside a chosen data folder. Load probes the file to classify its
 * format, and LoadEncrypted must come after it, because it reads the format Load recorded. Before
 * asking local storage to load, create or save, each operation sets the shared content file
 * store's format, path and, where needed, password. Settings loading is serialized by a spin-wait
 * flag rather than a monitor. Unloads and repository changes are announced through the messenger.
 */
#region Imports

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;

#endregion

namespace App.LocalStorage
{
    internal sealed class LocalStorageFacade : ILocalStorageFacade
    {
        #region Fields

        private readonly IAppSettings _appSettings;
        private readonly ISettingsStorage _appSettingsFile;
        private readonly IContentFileStore _contentFileStore;
        private readonly IUserSettingsStore _userSettingsStore;
        private readonly ILocalStorage _localStorage;
        private readonly IEncryptedContentVault _encryptedContentVault;
        private readonly IContentStore _contentStore;
        private readonly IMvxMessenger _mvxMessenger;

        /// <summary>
        /// Null until Load, a Create method or a Switch method assigns it. CloseDataFile sets it
        /// back to null, after which reading DataFormatType throws.
        /// </summary>
        private DataFormatType? __dataFormatType;
        /// <summary>
        /// Set only after an upgrade load has saved the settings. Once true, a later upgrade
        /// request with no folder counts as already loaded.
        /// </summary>
        private bool _mac;
        private string _localStorageFilePath;
        private string _appSettingsFilePath;
        private readonly IMvxLog _logger;
        /// <summary>
        /// Holds 0 when no LoadUserSettings call is running and 1 while one is. It is taken by
        /// compare-exchange and released by assigning 0.
        /// </summary>
        private int _lock = 0;

        #endregion

        #region .ctor

        public LocalStorageFacade(IAppSettings appSettings, ISettingsStorage appSettingsFile, IContentFileStore contentFileStore, IUserSettingsStore userSettingsStore, ILocalStorage localStorage, IEncryptedContentVault encryptedContentVault, IContentStore contentStore, IMvxLogProvider mvxLogProvider, IMvxMessenger mvxMessenger)
        {
            _appSettings = appSettings;
            _appSettingsFile = appSettingsFile;
            _contentFileStore = contentFileStore;
            _userSettingsStore = userSettingsStore;
            _localStorage = localStorage;
            _encryptedContentVault = encryptedContentVault;
            _contentStore = contentStore;
            _mvxMessenger = mvxMessenger;
            _logger = mvxLogProvider.GetLogFor<LocalStorageFacade>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reading this before any format is set, or after CloseDataFile, throws
        /// InvalidOperationException, so callers must load or create storage first.
        /// </summary>
        public DataFormatType DataFormatType
        {
            get
            {
                if (__dataFormatType == null)
                    throw new InvalidOperationException("Uninitialized storage");

                return __dataFormatType.Value;
            }
            private set => __dataFormatType = value;
        }

        public bool IsLocalStorageLoaded => _localStorage.IsLoaded;

        public bool AreSettingsLoaded => _userSettingsStore.IsLoaded;

        #endregion

        #region Public functions

        /// <summary>
        /// Returns true when settings end up loaded. If no folder is given, settings are already
        /// loaded and no upgrade is pending, it returns at once. Otherwise it waits for the flag,
        /// points the settings file at the current path and loads. For example, a second upgrade
        /// call after a successful first one returns early because _mac is set.
        /// </summary>
        public async Task<bool> LoadUserSettings(string appFolder = null, bool upgrade = false)
        {
            // Already loaded if we ignore the upgrade flag
            var loaded = appFolder == null && (_userSettingsStore.IsLoaded && (!upgrade || _mac));
            if (loaded)
                return loaded;

            // We wait to load the user again here.  Monitor locks were causing deadlock
            while (1 == Interlocked.CompareExchange(ref _lock, 1, 0))
            {
                // Polls every 100 ms. Setting loaded here only records that a wait happened, which
                // forces the recheck below.
                await Task.Delay(100);
                loaded = true;
            }

            // Another caller may have loaded the settings while we waited
            if (loaded)
                loaded = appFolder == null && (_userSettingsStore.IsLoaded && (!upgrade || _mac));
            if (loaded)
            {
                // The flag is released before this early return; otherwise every later caller
                // would spin forever.
                _lock = 0;
                return loaded;
            }

            // A supplied folder overrides both paths. Without one, the paths from the last Load,
            // Create or ChangeDataFolder are used, and after CloseDataFile they are null.
            if (appFolder != null)
                UpdateFilePaths(appFolder);

            _appSettingsFile.FileName = _appSettingsFilePath;
            // The load runs with this flag equal to upgrade. It is cleared before SaveAsync so the
            // save runs with it off.
            _appSettingsFile.AreSettingsStoredInLocalStorage = upgrade;

            try
            {
                await _userSettingsStore.LoadAsync().ConfigureAwait(false);

                if (upgrade)
                {
                    _appSettingsFile.AreSettingsStoredInLocalStorage = false;
                    await _userSettingsStore.SaveAsync().ConfigureAwait(false);

                    _mac = upgrade;
                }

                loaded = true;
            }
            catch (Exception)
            {
                // Only a load without an explicit folder falls back to resetting the settings, and
                // a failed reset leaves loaded false. With a folder, any load failure returns
                // false.
                if (appFolder == null)
                {
                    // Reset the user settings
                    try
                    {
                        _appSettingsFile.AreSettingsStoredInLocalStorage = false;
                        await _userSettingsStore.ResetAsync().ConfigureAwait(false);
                        loaded = true;
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // Released in finally so that a thrown load cannot leave the flag held.
                _lock = 0;
            }

            return loaded;
        }

        /// <summary>
        /// Clears the format and both paths and announces the unload first. It then unloads storage
        /// and clears user settings on the thread pool, in that order.
        /// </summary>
        public async Task CloseDataFile()
        {
            __dataFormatType = null;
            _localStorageFilePath = null;
            _appSettingsFilePath = null;
            _mvxMessenger.Publish(new LocalStorageUnloadedMessage(this));

            await Task.Run(UnloadLocalStorage).ConfigureAwait(false);
            await Task.Run(ClearUserSettings).ConfigureAwait(false);
        }

        /// <summary>
        /// Classifies the file at the folder's storage path. A missing file gives Invalid,
        /// encrypted content gives Base64, and readable content gives Xml after a trial load;
        /// anything else gives LegacyBase64. For example, content that ContainsContent accepts but
        /// Load rejects ends as Invalid. Settings load only for Base64 and Xml, so legacy files
        /// wait for LoadEncrypted.
        /// </summary>
        public async Task<DataFormatType> Load(string appDataFolder)
        {
            UpdateFilePaths(appDataFolder);
            if (!File.Exists(_localStorageFilePath))
                DataFormatType = DataFormatType.Invalid;
            else if (HasEncryptedContent())
                DataFormatType = DataFormatType.Base64;
            else if (HasContent())
            {
                DataFormatType = DataFormatType.Xml;
                _contentFileStore.DataFormatType = DataFormatType;
                _contentFileStore.FileName = _localStorageFilePath;

                // Verify XML is loadable
                try
                {
                    await Task.Run(LoadUnencryptedLocalStorage).ConfigureAwait(false);
                }
                catch
                {
                    DataFormatType = DataFormatType.Invalid;
                }
            }
            else
                DataFormatType = DataFormatType.LegacyBase64;

            if (DataFormatType != DataFormatType.Invalid && DataFormatType != DataFormatType.LegacyBase64)
                await LoadUserSettings().ConfigureAwait(false);

            return DataFormatType;
        }

        /// <summary>
        /// Requires an earlier Load, since the DataFormatType getter throws while the format is
        /// unset. The password reaches the content file store before the load runs.
        /// </summary>
        public async Task LoadEncrypted(string appDataFolder, string password)
        {
            UpdateFilePaths(appDataFolder);

            _contentFileStore.DataFormatType = DataFormatType;
            _contentFileStore.FileName = _localStorageFilePath;
            _contentFileStore.Password = password;

            await Task.Run(LoadEncryptedLocalStorage).ConfigureAwait(false);

            if (DataFormatType == DataFormatType.LegacyBase64)
            {
                _logger.Warn("DataFromat is LegacyBase64 - Attempting to upgrade data");

                // Upgrade from 1.4.x
                var upgradeFromLegacyEncrypted = await LoadUserSettings(null, true);

                // Settings are first loaded with upgrade true. Then the format becomes Base64 and
                // the store switches to it, so the following Save rewrites the legacy file in that
                // format.
                DataFormatType = DataFormatType.Base64;

                // Save using encrypted fromat
                _contentFileStore.DataFormatType = DataFormatType;
                _localStorage.UpdateUserSettings(null);
                _localStorage.Save();

                _logger.Warn("DataFromat is LegacyBase64 - Attempting to upgrade data finished");
            }
        }

        /// <summary>
        /// Only valid while storage is loaded. Marks the format Base64, gives the password to the
        /// store, adds an autoloading local repository under the given name and saves. The
        /// published id comes from the instance returned by AddRepository.
        /// </summary>
        public Task SwitchToEncrypted(string password, string localRepositoryName)
        {
            if (IsLocalStorageLoaded == false)
                throw new InvalidOperationException();

            DataFormatType = DataFormatType.Base64;

            _contentFileStore.DataFormatType = DataFormatType;
            _contentFileStore.FileName = _localStorageFilePath;
            _contentFileStore.Password = password;

            var localRepository = new LocalRepository {Name = localRepositoryName, IsAutoload = true};

            localRepository = (LocalRepository) _localStorage.AddRepository(localRepository);

            _localStorage.Save();

            _mvxMessenger.Publish(new RepositoryCreatedMessage(this, localRepository.Id));

            return Task.FromResult(0);
        }

        /// <summary>
        /// The reverse of SwitchToEncrypted: switches to Xml, removes the first Local-type
        /// repository if one exists, calls ClearAllSecretServerCredentials and saves. A deletion
        /// message is sent only when a repository was removed.
        /// </summary>
        public Task SwitchToUnencrypted()
        {
            if (IsLocalStorageLoaded == false)
                throw new InvalidOperationException();

            DataFormatType = DataFormatType.Xml;

            _contentFileStore.DataFormatType = DataFormatType;
            _contentFileStore.FileName = _localStorageFilePath;

            var localRepository = _localStorage.GetRepositories().FirstOrDefault(repository => repository.Type == SecretRepositoryType.Local);

            if (localRepository != null)
                _localStorage.DeleteRepository(localRepository);

            _localStorage.ClearAllSecretServerCredentials();

            _localStorage.Save();

            if (localRepository != null)
                _mvxMessenger.Publish(new RepositoryDeletedMessage(this, localRepository.Id));

            return Task.FromResult(0);
        }

        /// <summary>
        /// Repoints both stores at the new folder without loading, moving or saving any data.
        /// </summary>
        public void ChangeDataFolder(string appDataFolder)
        {
            UpdateFilePaths(appDataFolder);

            _contentFileStore.FileName = _localStorageFilePath;
            _appSettingsFile.FileName = _appSettingsFilePath;
        }

        public async Task CreateEncrypted(string appDataFolder, string password, string localRepositoryName)
        {
            DataFormatType = DataFormatType.Base64;

            _contentFileStore.DataFormatType = DataFormatType;
            // Builds the path directly instead of using UpdateFilePaths, and records it in
            // _localStorageFilePath.
            _localStorageFilePath = Path.Combine(appDataFolder, _appSettings.LocalStorageFileName);
            _contentFileStore.FileName = _localStorageFilePath;
            _contentFileStore.Password = password;

            // Creation runs on the thread pool. The settings file is then set up in the same
            // folder, which also loads the settings.
            await Task.Run(() => _localStorage.Create(localRepositoryName)).ConfigureAwait(false);

            await CreateSettingsFile(appDataFolder).ConfigureAwait(false);
        }

        public async Task CreateUnencrypted(string appDataFolder)
        {
            DataFormatType = DataFormatType.Xml;

            _contentFileStore.DataFormatType = DataFormatType;
            _localStorageFilePath = Path.Combine(appDataFolder, _appSettings.LocalStorageFileName);
            _contentFileStore.FileName = _localStorageFilePath;

            await Task.Run(CreateUnencryptedLocalStorage).ConfigureAwait(false);
            await CreateSettingsFile(appDataFolder).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets only the settings path, then loads through LoadUserSettings with no folder, so it
        /// shares the same serialization and reset fallback.
        /// </summary>
        public async Task CreateSettingsFile(string appDataFolder)
        {
            _appSettingsFilePath = Path.Combine(appDataFolder, _appSettings.AppSettingsFileName);

            await LoadUserSettings();
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Both paths combine the folder with the configured file names. They are used by Load,
        /// LoadEncrypted, ChangeDataFolder and LoadUserSettings whenever a folder is given.
        /// </summary>
        private void UpdateFilePaths(string appDataFolder)
        {
            _localStorageFilePath = Path.Combine(appDataFolder, _appSettings.LocalStorageFileName);
            _appSettingsFilePath = Path.Combine(appDataFolder, _appSettings.AppSettingsFileName);
        }

        private bool HasContent()
        {
            return _contentStore.ContainsContent(_localStorageFilePath);
        }

        private bool HasEncryptedContent()
        {
            return _encryptedContentVault.ContainsEncryptedContent(_localStorageFilePath);
        }

        private void UnloadLocalStorage() => _localStorage.Unload();

        private void ClearUserSettings() => _userSettingsStore.ClearUserSettings();

        /// <summary>
        /// Both load helpers call the same Load. Any difference comes from the format and password
        /// already set on the content file store.
        /// </summary>
        private void LoadUnencryptedLocalStorage() => _localStorage.Load();

        private void LoadEncryptedLocalStorage() => _localStorage.Load();

        /// <summary>
        /// Passes no repository name, unlike CreateEncrypted, which supplies one.
        /// </summary>
        private void CreateUnencryptedLocalStorage() => _localStorage.Create(null);

        #endregion
    }
}
