/*
 * Icons a tab can show; ITabViewModel.Image is nullable, so a tab may carry none of these.
 */
namespace Zendedex.ConnectionManager.Core.Constants
{
    public enum TabModelImage
    {
        Recording,
        Favorites,
        ActiveSessions,
        RecentConnections,
        SharedSecrets,
        Explorer,
        Avb,
        Ssh,
        Telnet,
        Rdp,
        Vnc,
        Video
    }
}
