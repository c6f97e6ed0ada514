using Zendedex.ConnectionManager.Common.Constants;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// Container for secret repository.
    /// </summary>
    public abstract class SecretRepository
    {
        /// <summary>
        /// Subclasses pass their own repository type here so Type is set before any property is
        /// read.
        /// </summary>
        public SecretRepository(SecretRepositoryType repositoryType)
        {
            Type = repositoryType;
        }

        public string Id { get; set; }
        public string Name { get; set; }

        public SecretRepositoryType Type { get; set; }

        public bool IsAutoload { get; set; }

        /// <summary>
        /// Transient flag indicating that this repo is locked and credentials are needed
        /// </summary>
        [JsonIgnore]
        public bool IsLocked { get; set; } = true;

        /// <summary>
        /// Like IsLocked, this is excluded from JSON, so it resets to false on every load.
        /// </summary>
        [JsonIgnore]
        public bool IsUnlocking { get; set; }
    }
}
