/*
 * Holds one secret's values for display as a row of the secrets grid. It has only plain settable
 * properties and no logic, so whatever builds the grid fills every value.
 */
using System;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// A row of the secrets grid; its property names are the grid's column keys
    /// (SecretsGridMetadataProvider).
    /// </summary>
    public class GridSecretItem
    {
        public string Name { get; set; }
        public string V1Host { get; set; }
        public string V1Port { get; set; }
        public string User { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// IsValid is the only non-nullable flag, so a newly built row starts with it false.
        /// </summary>
        public bool IsValid { get; set; }
        public string StorageLocation { get; set; }
        public string StorageLocationDisplayName { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Expires, LastAccessed and LastModified are nullable, so a row can carry no date for any
        /// of them.
        /// </summary>
        public DateTime? Expires { get; set; }
        public string Path { get; set; }
        public string Note { get; set; }
        public string Connection { get; set; }
        public string ConnectionType { get; set; }
        public DateTime? LastAccessed { get; set; }
        public DateTime? LastModified { get; set; }
    }
}
