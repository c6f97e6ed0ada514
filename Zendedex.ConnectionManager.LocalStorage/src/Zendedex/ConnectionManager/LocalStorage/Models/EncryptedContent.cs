namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// The versioned envelope written inside a password-encrypted data file; Content is the
    /// serialized Content.
    /// </summary>
    public class EncryptedContent
    {
        public string Version { get; set; }
        public string Content { get; set; }
    }
}
