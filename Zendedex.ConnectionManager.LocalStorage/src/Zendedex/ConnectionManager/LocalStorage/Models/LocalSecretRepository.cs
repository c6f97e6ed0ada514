using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// The folders and secrets of the local repository inside the data file.
    /// </summary>
    public class LocalSecretRepository
    {
        public string Id { get; set; }
        public List<SecretFolder> Folders { get; set; }
        public List<Secret> Secrets { get; set; }
    }
}
