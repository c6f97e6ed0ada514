using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// The state of one repository as the configuration sees it: which it is, its kind, the
    /// application mode it runs in and whether it is locked.
    /// </summary>
    public class RepositorySettings
    {
        public string DatabaseId { get; set; }
        public SecretRepositoryType RepositoryType { get; set; }
        public ApplicationMode ApplicationMode { get; set; }
        public bool Locked { get; set; }
        /// <summary>
        /// True while changes to the repository are not written yet.
        /// </summary>
        public bool RequireCommit { get; set; }
    }
}
