using System.Collections.Generic;

namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    public class StorageSettings
    {
        /// <summary>
        /// Paths of the files to import; RdpFileStorage.Open rejects a list that is null or empty.
        /// </summary>
        public List<string> Files { get; set; }
    }
}
