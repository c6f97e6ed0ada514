namespace Zendedex.ConnectionManager.Common.Models
{
    using System;

    public class SecretFolder : SecretRepositoryEntity, IEquatable<SecretFolder>
    {
        /// <summary>
        /// The folder's children and connections as a console dialog lists them, and whether the
        /// folder is managed there. They travel with a dialog request only and are not stored.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.Generic.List<SecretFolder> ChildFolders { get; set; } = new System.Collections.Generic.List<SecretFolder>();
        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.Generic.List<Secret> Secrets { get; set; } = new System.Collections.Generic.List<Secret>();
        [Newtonsoft.Json.JsonIgnore]
        public bool IsManaged { get; set; }

        /// <summary>
        /// Compares identity, placement and path fields; a null argument throws.
        /// </summary>
        public bool Equals(SecretFolder other)
        {
            return SecretRepositoryId == other.SecretRepositoryId && Id == other.Id &&
                   ParentFolderId == other.ParentFolderId && Name == other.Name &&
                   FolderPath == other.FolderPath && FullPath == other.FullPath;
        }
    }
}
