using System.Threading;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Groups;

namespace Zendedex.ConnectionManager.Common.Models
{
   
    /// <summary>
    /// Settings shared by one bulk open of a group of records.
    /// </summary>
    public sealed class BulkOpenContext
    {
        public SecretLauncher DefaultLauncher { get; set; }
        public SecretGroup Group { get; set; }
        /// <summary>
        /// Null means the bulk open cannot be cancelled.
        /// </summary>
        public CancellationToken? CancellationToken { get; set; }
        /// <summary>
        /// True opens the records one after another without the session manager's throttle of
        /// seven concurrent openings.
        /// </summary>
        public bool Expedite { get; set; }
    }
}
