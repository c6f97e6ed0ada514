namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    /// <summary>
    /// Helper constants to deal with the conversion of a remote desktop secret into a format external csv file. Properties mis match so keyValuePair helps here
    /// </summary>
    public static class RdpProperties
    {
        /// <summary>
        /// These values are column or property keys used to match external fields to remote desktop
        /// secret properties, so renaming a value changes which field is matched.
        /// </summary>
        public const string Name = "Name";
        public const string ComputerName = "ComputerName";
        public const string Port = "Port";
        public const string Credentials = "Credentials";
        public const string UserName = "UserName";
        public const string Password = "Password";
        public const string CustomWidth = "CustomWidth";
        public const string CustomHeight = "CustomHeight";
        public const string AutoExpand = "AutoExpand";
        public const string ColorDepth = "ColorDepth";
        public const string RunAsAdmin = "RunAsAdmin";
        public const string IsLocalClipboardEnabled = "IsLocalClipboardEnabled";
        public const string IsLocalDrivesEnabled = "IsLocalDrivesEnabled";
        public const string IsLocalPrinterEnabled = "IsLocalPrinterEnabled";
        public const string IsLocalSmartCardsEnabled = "IsLocalSmartCardsEnabled";
        /// <summary>
        /// The key differs from the member name here: the external field is Audio, and recording
        /// maps to IsRecordAudio.
        /// </summary>
        public const string AudioPlayback = "Audio";
        public const string AudioRecording = "IsRecordAudio";
    }
}
