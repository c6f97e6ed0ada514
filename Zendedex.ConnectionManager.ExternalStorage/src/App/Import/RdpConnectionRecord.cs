/*
 * Describes one RDP connection with typed values: dimensions and redirection switches as integers,
 * and colour depth and audio playback as enums nested in the record.
 */
namespace App.Import
{
    internal sealed class RdpConnectionRecord
    {
        public string FullAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        /// <summary>
        /// Each SessionBitsPerPixel member's value equals its bit depth, so casting Bpp24 to int
        /// gives 24; 15 and 16 are separate members.
        /// </summary>
        public SessionBitsPerPixel SessionBPP { get; set; }
        public int RedirectClipboards { get; set; }
        public int RedirectDrives { get; set; }
        public int RedirectPrinters { get; set; }
        public int RedirectSmartCards { get; set; }
        public AudioModeOption AudioMode { get; set; }
        public int AudioCaptureMode { get; set; }
        public enum SessionBitsPerPixel
        {
            Bpp8 = 8,
            Bpp15 = 15,
            Bpp16 = 16,
            Bpp24 = 24,
            Bpp32 = 32,
        }
        public enum AudioModeOption
        {
            PlayLocally = 0,
            PlayOnServer = 1,
            DoNotPlay = 2,
        }
    }
}
