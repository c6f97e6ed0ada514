/*
 * Holds two bracketed tokens as string constants, one for a tunnel's remote host and one for its
 * port.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    public static class LaunchExternalAppProxyArguments
    {
        public const string TunnelRemoteHost = "[TunnelRemoteHost]";
        public const string TunnelRemotePort = "[TunnelRemotePort]";
    }
}
