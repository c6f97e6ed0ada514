namespace Zendedex.ConnectionManager.Common.Models
{
    using Constants;
    public abstract class Secret :  SecretRepositoryEntity
    {
        public Secret(SecretType secretType)
        {
            // The type is fixed at construction and cannot be changed later.
            Type = secretType;
        }
        public SecretType Type { get; private set; }
        /// <summary>
        /// Derived only from BulkOpenContext; set that context to null to leave bulk-open mode.
        /// </summary>
        public bool IsBulkOpen { get { return BulkOpenContext != null;} }
        public BulkOpenContext BulkOpenContext { get; set; }

        /// <summary>
        /// Free text and tags of the connection, as a CSV import brings them.
        /// </summary>
        public string Description { get; set; }
        public string Tags { get; set; }
    }
}
