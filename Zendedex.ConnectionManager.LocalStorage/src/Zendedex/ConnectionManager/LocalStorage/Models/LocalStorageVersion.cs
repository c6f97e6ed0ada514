/*
 * Holds the current local storage version as a constant string.
 */
namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    
    internal static class LocalStorageVersion
    {
        public const string CurrentVersion = "2.0";
    }
}
