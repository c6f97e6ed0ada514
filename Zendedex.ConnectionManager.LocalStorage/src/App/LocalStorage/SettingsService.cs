/*
 * Loads and saves settings through one of two backends, chosen by AreSettingsStoredInLocalStorage.
 * One is the local storage, which holds only user settings. The other is the settings file store
 * at FileName. Both properties are set from outside and must be in place before a load or save
 * call.
 */
using AutoMapper;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Models;
using System.Threading.Tasks;

namespace App.LocalStorage
{
    /// <inheritdoc />
    internal sealed class SettingsService : ISettingsStorage
    {
        private readonly ILocalStorage _localStorage;
        private readonly IMapper _mapper;
        private readonly ISettingsFileStore _serializer;
        private readonly IAppSettings _appSettings;
        public string FileName { get; set; }
        public bool AreSettingsStoredInLocalStorage { get; set; }

        public SettingsService(
            ILocalStorage localStorage,
            IMapper mapper,
            ISettingsFileStore serializer,
            IAppSettings appSettings)
        {
            _localStorage = localStorage;
            _mapper = mapper;
            _serializer = serializer;
            _appSettings = appSettings;
        }

        /// <inheritdoc />
        public async Task<SettingsContent> LoadSettingsAsync()
        {
            // Local storage keeps only user settings, so OS type and version are rebuilt on each
            // load rather than read back.
            if (AreSettingsStoredInLocalStorage)
            {
                var userSettings = _localStorage.GetUserSettings();

                if (userSettings == null)
                {
                    // When nothing is stored yet, the app's default user settings are returned
                    // instead of null.
                    userSettings = _appSettings.DefaultUserSettings;
                }
                return new SettingsContent
                {
                    OsType = this.GetOsType(),
                    Version = Constants.Version,
                    UserSettings = userSettings
                };
            }
            else
            {
                return await _serializer.LoadSettingsAsync(FileName).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task SaveSettingsAsync(SettingsContent settings)
        {
            if (AreSettingsStoredInLocalStorage)
            {
                // Only the UserSettings mapped from the content reach this backend. OsType and
                // Version are not kept here.
                var userSettings = _mapper.Map<UserSettings>(settings);
                _localStorage.UpdateUserSettings(userSettings);
                _localStorage.Save();
            }
            else {
                await _serializer.SaveSettingsAsync(settings, FileName);
            }
        }

        private OsType GetOsType()
        {
            // A true IsMacApp gives OSX; any other app is reported as Windows.
            return _appSettings.IsMacApp ? OsType.OSX : OsType.Windows;
        }
    }
}
