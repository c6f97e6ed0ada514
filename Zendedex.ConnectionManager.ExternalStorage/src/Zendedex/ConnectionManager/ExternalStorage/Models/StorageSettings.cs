using System.Collections.Generic;

namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    public class StorageSettings
    {
        /// <summary>
        /// Paths of the files to import; RdpFileStorage.Open rejects a list that is null or empty.
        /// </summary>
        public List<string> Files { get; set; }

        /// <summary>
        /// The access and default user an import gives the entries it writes (BuildSecretService).
        /// </summary>
        public ProfileCredentials ProfileCredentials { get; set; }
    }
}
