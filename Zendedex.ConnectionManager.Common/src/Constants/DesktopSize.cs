/*
 * Lists remote desktop sizes: Auto and Custom first, then fixed sizes with the width and height in
 * each name. Values are numbered from 0 in declaration order, so inserting a member shifts every
 * later value.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    public enum DesktopSize
    {
        Auto,
        Custom,
        Size640x480,
        Size800x600,
        Size960x720,
        Size1024x768,
        Size1280x960,
        Size1400x1050,
        Size1440x1080,
        Size1600x1200,
        Size1856x1392,
        Size1920x1440,
        Size2048x1536,
        /// <summary>
        /// A wider aspect ratio starts here, so the numeric values do not rise with screen area and
        /// cannot rank sizes.
        /// </summary>
        Size1280x800,
        Size1440x900,
        Size1680x1050,
        Size1920x1200,
        Size2560x1600,
        Size2880x1800,
        Size1024x576,
        Size1152x648,
        Size1280x720,
        Size1366x768,
        Size1600x900,
        Size1920x1080,
        Size2560x1440,
        Size3840x2160,
        Size7680x4320,
        // The secrets-server client's name (010) of the size that fits the screen.
        FullScreen = Auto,
        // Name the WPF program (005) uses.
        CustomSize = Custom
    }
}
