using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    /// <summary>
    /// Values the local storage writes and reports.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The version written into the data and settings files.
        /// </summary>
        public const string Version = LocalStorageVersion.CurrentVersion;

        public const string RepositoryIsLockedError = "The repository is locked.";
    }
}
