using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// The result of a get repositories call
    /// </summary>
    public sealed class GetRepositoriesResult
    {
        /// <summary>
        /// The list of repositories that matched in this page
        /// </summary>
        public List<SecretRepository> Repositories { get; set; }

        /// <summary>
        /// The total amount of items that match this request
        /// </summary>
        public int TotalCount { get; set; }
    }
}
