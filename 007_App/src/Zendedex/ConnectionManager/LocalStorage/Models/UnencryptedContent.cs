using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// The data file as written without a master password (JsonEncryptedFileStore); mapped to and
    /// from Content.
    /// </summary>
    public class UnencryptedContent
    {
        public string Version { get; set; }
        public OsType OsType { get; set; }
        public UserSettings UserSettings { get; set; }
        public List<SecretRepository> Repositories { get; set; }
        public List<RecentSecret> RecentSecrets { get; set; }
        public LocalSecretRepository LocalRepository { get; set; }
    }
}
