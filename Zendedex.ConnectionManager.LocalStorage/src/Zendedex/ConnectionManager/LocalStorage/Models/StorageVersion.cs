namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// Versions written in the envelope of an encrypted data file.
    /// </summary>
    internal static class StorageVersion
    {
        public const string V2 = LocalStorageVersion.CurrentVersion;
    }
}
