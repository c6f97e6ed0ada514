namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// The data file as written without a master password (JsonEncryptedFileStore); mapped to and
    /// from Content.
    /// </summary>
    public class UnencryptedContent : Content
    {
    }
}
