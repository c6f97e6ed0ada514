using System;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    public static class AppSettingsUtils
    {
        /// <summary>
        /// The data folder setting with its environment variables expanded, e.g. the default
        /// "%appdata%\Zendedex\Connection Manager" becomes the user's roaming folder path.
        /// </summary>
        public static string ResolveAppDataFolder(string appDataFolder)
        {
            if (string.IsNullOrEmpty(appDataFolder))
            {
                return appDataFolder;
            }

            return Environment.ExpandEnvironmentVariables(appDataFolder);
        }
    }
}
