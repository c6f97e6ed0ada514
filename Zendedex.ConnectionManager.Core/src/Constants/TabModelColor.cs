/*
 * Tab colors: four named after a tab kind, followed by four fixed hues.
 */
namespace Zendedex.ConnectionManager.Core.Constants
{
    public enum TabModelColor
    {
        ContextTabColor,
        RdpSessionTabColor,
        SshSessionTabColor,
        ExternalAppSessionTabColor,
        Red,
        Green,
        Blue,
        Orange
    }
}
