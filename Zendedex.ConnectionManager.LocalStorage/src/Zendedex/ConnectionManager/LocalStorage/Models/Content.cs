using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// The whole local data file: the repositories, the local repository's folders and secrets,
    /// the recent secrets and (in older files) the user settings.
    /// </summary>
    public class Content
    {
        public string Version { get; set; }
        public OsType OsType { get; set; }
        public UserSettings UserSettings { get; set; }
        public List<SecretRepository> Repositories { get; set; }
        public List<RecentSecret> RecentSecrets { get; set; }
        public LocalSecretRepository LocalRepository { get; set; }
    }
}
