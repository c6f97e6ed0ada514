namespace Zendedex.ConnectionManager.Common.Models
{
    using System.ComponentModel;
    using Constants;

    /// <summary>
    /// Get entities by their defining request
    /// </summary>
    public class GetEntitiesRequest
    {
        /// <summary>
        /// Offset in the count of total number of arguments
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Number of rows to fetch in a page
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Sorting direction for results
        /// </summary>
        public ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Filter text
        /// </summary>
        public string FilterText { get; set; }

        /// <summary>
        /// The column to sort by
        /// </summary>
        public string SortColumn { get; set; }

        /// <summary>
        /// Return only secrets
        /// </summary>
        public bool ReturnSecretsOnly { get; set; }

        /// <summary>
        /// Folder to use in filtering
        /// </summary>
        public SecretFolder Folder { get; set; }

        /// <summary>
        /// Try to scroll to this entity on return
        /// </summary>
        public SecretRepositoryEntity ScrollToEntity { get; set; }

        /// <summary>
        /// Include subfolders
        /// </summary>
        public bool IncludeSubfolders { get; set; }

        /// <summary>
        /// Connection type attached to an entity
        /// </summary>
        public SecretRepositoryEntityConnectionType ConnectionType { get; set; }
    }
}
