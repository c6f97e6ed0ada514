using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// The result of a get entities call
    /// </summary>
    public sealed class GetEntitiesResult
    {
        /// <summary>
        /// The list of entities that matched in this page
        /// </summary>
        public List<SecretRepositoryEntity> Entities { get; set; }

        /// <summary>
        /// The total amount of entities that match this request
        /// </summary>
        public int TotalCount { get; set; }
    }
}
