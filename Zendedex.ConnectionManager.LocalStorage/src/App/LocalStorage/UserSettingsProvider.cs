/*
 * Serves user settings from the settings store once it has loaded and falls back to the app's
 * default settings before that. Changes can be saved only through a loaded store.
 */
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;

namespace App.LocalStorage
{
    internal class UserSettingsProvider : Zendedex.ConnectionManager.Common.Interfaces.IUserSettingsProvider
    {
        private readonly IUserSettingsStore userSettingsStore;
        private readonly IAppSettings appSettings;

        public UserSettingsProvider(IUserSettingsStore userSettingsStore, IAppSettings appSettings)
        {
            this.userSettingsStore = userSettingsStore;
            this.appSettings = appSettings;
        }

        public UserSettings DefaultUserSettings => appSettings.DefaultUserSettings;

        public UserSettings UserSettings => userSettingsStore.IsLoaded ? userSettingsStore.GetUserSettings() : DefaultUserSettings;

        public Task SaveUserSettings(UserSettings settings)
        {
            // The load check comes first, so a null settings argument on an unloaded store still
            // yields InvalidOperationException.
            if (!userSettingsStore.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            if (settings == null)
            {
                throw new ArgumentNullException(Messages.UserSettingsNull);
            }

            userSettingsStore.SetUserSettings(settings);
            // The save task is returned without being awaited, so any failure reaches the caller
            // only when it awaits.
            var task = userSettingsStore.SaveAsync();

            return task;
        }
    }
}
