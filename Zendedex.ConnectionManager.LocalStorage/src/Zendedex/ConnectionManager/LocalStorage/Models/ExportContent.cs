using System.Collections.Generic;

namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// An export file: its schema version and the exported folders and secrets.
    /// </summary>
    public class ExportContent
    {
        public string SchemaVersion { get; set; }
        public List<ExportFolder> Folders { get; set; }
        public List<ExportSecret> Secrets { get; set; }
    }
}
