/*
 * Lists the kinds of content an explorer view can show. Several names share one number, so the
 * same value reached through different names compares equal.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Favorites is 0 and so the default.
    /// </summary>
    public enum ExplorerContentType
    {
        Favorites,
        SharedWithMe,
        LocalRepository,
        RemoteRepository,
        UnlockingRepository,
        ContentLoading,
        EmptyContent,
        Root,
        // Names the core (009) uses.
        Empty = EmptyContent,
        Unlocking = UnlockingRepository,
        RemoteRepositories = RemoteRepository,
        /// <summary>
        /// Explicit values start at 100, above the positional 0 to 7, so the two ranges cannot
        /// overlap.
        /// </summary>
        AllItems = 100,
        List = 101,
        NoResults = 102,
        NoSecret = 103,
        OfflineCache = 104,
        PasswordRequest = 105,
        RepositoryList = 106,
        Search = 107,
        Secrets = 108,
        Table = 109,
        // Names the WPF program (005) uses.
        Home = AllItems,
        Repo = RepositoryList,
        Secret = Secrets,
        Locked = PasswordRequest,
        /// <summary>
        /// New names continue at 110, after Table (109), while the aliases above reuse existing
        /// numbers.
        /// </summary>
        Folder = 110,
        Error = 111,
        Disconnected = 112,
        Configured = 113
    }
}
