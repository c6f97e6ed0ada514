using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Models
{
    using System.ComponentModel;

    /// <summary>
    /// Get repositories by their defining request
    /// </summary>
    public class GetRepositoriesRequest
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
        /// Filter by these repositories
        /// </summary>
        public SecretRepositoryType? SecretRepositoryType;
    }
}
