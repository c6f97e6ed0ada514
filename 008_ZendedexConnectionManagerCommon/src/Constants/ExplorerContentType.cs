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
        Root
    }
}
