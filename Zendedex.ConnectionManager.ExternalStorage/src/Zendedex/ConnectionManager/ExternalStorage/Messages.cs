namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Log message texts of the import storages.
    /// </summary>
    internal static class Messages
    {
        /// <summary>
        /// {0} is the exception that stopped the row.
        /// </summary>
        internal const string Import_ImportingRowError = "Importing a row failed: {0}";
    }
}
