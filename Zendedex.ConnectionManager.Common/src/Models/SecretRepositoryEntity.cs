using Zendedex.ConnectionManager.Common.Models.Security;

namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// One saved entry inside a repository, linked back to it by SecretRepositoryId.
    /// </summary>
    public class SecretRepositoryEntity
    {
        public string Id { get; set; }
        public string ParentFolderId { get; set; }

        /// <summary>
        /// ID of <see cref="SecretRepository"/>
        /// </summary>
        public string SecretRepositoryId { get; set; }

        public string Name { get; set; }
        public string FolderPath { get; set; }
        public string FullPath { get; set; }

        /// <summary>
        /// Credentials of this entry; FolderPath and FullPath are stored as given and not derived
        /// here.
        /// </summary>
        public Credentials Credentials { get; set; }

        /// <summary>
        /// Client setting.  Per-user per-entity setting controlling whether to mark this item as a favorite
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>True for a folder entry (the explorer's pieces ask every entity).</summary>
        public bool IsFolder => this is SecretFolder;
    }
}
