namespace Zendedex.ConnectionManager.Common.Models
{
    using System;

    public class SecretFolder : SecretRepositoryEntity, IEquatable<SecretFolder>
    {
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
