namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// A folder in an export file.
    /// </summary>
    public class ExportFolder
    {
        public string Id { get; set; }
        public string ParentFolderId { get; set; }
        public string Name { get; set; }
        public bool IsFavorite { get; set; }
        public ExportCredentials Credentials { get; set; }
    }
}
