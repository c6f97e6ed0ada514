using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// The settings of every known repository and which one is active.
    /// </summary>
    public class RepositorySettingsCollection
    {
        public string ActiveRepositoryId { get; set; }
        public List<RepositorySettings> Repositories { get; set; }
    }
}
