using System.Linq;

namespace Zendedex.ConnectionManager.Common.Models
{
    using Constants;

    /// <summary>
    /// A collection of secrets from win credential manager or any other connection type that does not need remote access
    /// </summary>
    public class LocalRepository : SecretRepository
    {
        /// <summary>
        /// Construct win credential manager or other locally stored repository
        /// </summary>
        public LocalRepository() : base(SecretRepositoryType.Local)
        {
        }
    }
}
