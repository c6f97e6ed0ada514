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
        Unknown
    }
}
