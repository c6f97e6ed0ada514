/*
 * Holds one connection's settings entirely as strings, so numeric and on/off values such as Width,
 * FullScreen or ColorDepth arrive unparsed, and any conversion happens wherever an entry is read.
 */
namespace App.Import
{
    internal sealed class ConnectionEntry
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Size fields are text as well, so an empty or non-numeric Width or Height is not rejected
        /// here.
        /// </summary>
        public string SameSizeAsClientArea { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string FullScreen { get; set; }
        public string ColorDepth { get; set; }
        public string RedirectClipboard { get; set; }
        public string ConnectToConsole { get; set; }
        public string RedirectDrives { get; set; }
        public string RedirectPrinters { get; set; }
        public string RedirectSmartCards { get; set; }
        public string AudioRedirection { get; set; }
        public string AudioCaptureRedirection { get; set; }
    }
}
