using System;
using System.IO;
using System.Linq;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Where a local storage location lies: on a network share, or in a folder a cloud client
    /// synchronizes (the configuration treats both as shared with other machines).
    /// </summary>
    internal static class StorageLocationExtensions
    {
        // Folder names of the common cloud clients' synchronized folders.
        private static readonly string[] CloudFolderNames = { "OneDrive", "Dropbox", "Google Drive", "iCloudDrive", "Box" };

        /// <summary>
        /// A UNC path or a path on a network drive.
        /// </summary>
        public static bool IsSharedLocation(this string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return false;
            }

            if (location.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return true;
            }

            try
            {
                var root = Path.GetPathRoot(Path.GetFullPath(location));
                return !string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A path inside the user's OneDrive folders (from the environment) or inside a folder named
        /// after a cloud client.
        /// </summary>
        public static bool IsCloudLocation(this string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return false;
            }

            var fullPath = Path.GetFullPath(location);
            var cloudRoots = new[] { "OneDrive", "OneDriveCommercial", "OneDriveConsumer" }
                .Select(Environment.GetEnvironmentVariable)
                .Where(root => !string.IsNullOrEmpty(root));
            if (cloudRoots.Any(root => fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            var folders = fullPath.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            return folders.Any(folder => CloudFolderNames.Any(name =>
                folder.Equals(name, StringComparison.OrdinalIgnoreCase)
                || folder.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase)
                || folder.StartsWith(name + "-", StringComparison.OrdinalIgnoreCase)));
        }
    }
}
