namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Unknown is last, so default(DataFormatType) is OldEncrypted.
    /// </summary>
    public enum DataFormatType
    {
        OldEncrypted,
        Encrypted,
        Unencrypted,
        SettingsOnly,
        Unknown,

        // Names the local storage (007) uses for the same formats.
        Invalid = Unknown,
        LegacyBase64 = OldEncrypted,
        Serializable = OldEncrypted,
        Base64 = Encrypted,
        Xml = Unencrypted,
        Json = Unencrypted,
        // Names the core (009) uses.
        Local = Encrypted,
        CanLoadLocalStorage = 100,
        CanLoadExcelStorage = 101
    }
}
