namespace App.LocalStorage
{
    partial class UserSettingsService
    {
        /// <summary>
        /// The version written into the settings file.
        /// </summary>
        private static string AppVersion => Constants.Version;
    }
}
