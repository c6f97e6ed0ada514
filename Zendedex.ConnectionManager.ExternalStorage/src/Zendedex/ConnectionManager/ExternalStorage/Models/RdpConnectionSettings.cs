namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    /// <summary>
    /// The settings read from one .rdp file; its member names are the keys of the values handed to
    /// the secret mapping.
    /// </summary>
    public class RdpConnectionSettings
    {
        public string Host { get; set; }
        public string Name { get; set; }
        public string UserName { get; set; }
        public string Description { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public int ColorDepth { get; set; }
        public int RedirectClipboard { get; set; }
        public int RedirectDrives { get; set; }
        public int RedirectPrinters { get; set; }
        public int RedirectSmartCards { get; set; }
        public string PlayAudio { get; set; }
        public int RecordAudio { get; set; }
    }
}
