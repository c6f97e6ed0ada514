namespace Mappings
{
    internal sealed partial class SecretServerSyncService
    {
        /// <summary>
        /// The folder cache (Cancellation) and the service (Cache) AssignPaths reads.
        /// </summary>
        private sealed partial class FavoriteContext
        {
            internal SecretFolderCache Cancellation;

            internal SecretServerSyncService Cache;
        }
    }
}
