/*
 * Holds the user's settings in memory between loading them from storage and saving them back.
 * LoadAsync reads the stored content and repairs it before keeping its UserSettings. Settings
 * saved for another OS type are replaced with defaults, and missing tab naming settings are filled
 * in. If anything changed, a save is started without being awaited. SaveAsync writes the held
 * settings together with the current OS type and AppVersion. Get and Set pass the settings through
 * the mapper on both sides.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    partial class UserSettingsService : IUserSettingsStore
    {
        private readonly ISettingsStorage _settingsStorage;
        private readonly IMapper _mapper;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// This is null until LoadAsync, ResetAsync or SetUserSettings assigns it, and it becomes
        /// null again after ClearUserSettings.
        /// </summary>
        private UserSettings _loadedSettings;

        public UserSettingsService(ISettingsStorage settingsStorage, IMapper mapper, IAppSettings appSettings)
        {
            _settingsStorage = settingsStorage;
            _mapper = mapper;
            _appSettings = appSettings;
        }

        public bool IsLoaded { get; private set; }

        public async Task LoadAsync()
        {
            // Loading a second time throws unless ClearUserSettings is called in between.
            if (IsLoaded)
            {
                throw new InvalidOperationException();
            }

            var content = await _settingsStorage.LoadSettingsAsync().ConfigureAwait(false);

            var isUpdated = false;

            ValidateUnknownOsType(content, out isUpdated);

            _loadedSettings = content.UserSettings;

            // IsLoaded is set to true before the background save finishes.
            if (isUpdated)
            {
                //Asyncronously, must not block the callee
                SaveInBackground();
            }

            IsLoaded = true;
        }

        public void SaveInBackground()
        {
            Task.Run(SaveSettingsAsync);
        }

        void ValidateUnknownOsType(SettingsContent content, out bool isUpdated)
        {
            isUpdated = false;

            // A file written for the other OS discards all stored user settings; for example, a
            // Windows file read by the Mac app gets DefaultUserSettings as a whole.
            if (content.OsType != OsType)
            {
                content.UserSettings = _appSettings.DefaultUserSettings;
                isUpdated = true;
                return;
            }

            // This is only reached when the OS type matches, so settings that were replaced with
            // defaults are never patched here.
            if (content.UserSettings.TabNamingSettings == null)
            {
                content.UserSettings.TabNamingSettings = _appSettings.DefaultUserSettings.TabNamingSettings;
                isUpdated = true;
            }
        }

        private OsType OsType => _appSettings.IsMacApp ? OsType.MacOs : OsType.Windows;

        public async Task SaveAsync()
        {
            var content = new SettingsContent
            {
                OsType = OsType,
                Version = AppVersion,
                UserSettings = _loadedSettings
            };

            await _settingsStorage.SaveSettingsAsync(content);
        }

        public async Task ResetAsync()
        {
            // The DefaultUserSettings instance is assigned directly, without going through the
            // mapper.
            _loadedSettings = _appSettings.DefaultUserSettings;

            await SaveAsync();

            // IsLoaded is set even if LoadAsync never ran, so a later LoadAsync throws until
            // ClearUserSettings is called.
            IsLoaded = true;
        }

        public void SetUserSettings(UserSettings settings)
        {
            _loadedSettings = _mapper.Map<UserSettings, UserSettings>(settings);
        }

        public UserSettings GetUserSettings()
        {
            return _mapper.Map<UserSettings, UserSettings>(_loadedSettings);
        }

        public void ClearUserSettings()
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException();
            }

            IsLoaded = false;
            _loadedSettings = null;
        }

        /// <summary>
        /// This wraps SaveAsync for Task.Run and drops the captured context.
        /// </summary>
        private async Task SaveSettingsAsync()
        {
            await SaveAsync().ConfigureAwait(false);
        }
    }
}
