namespace Zendedex.ConnectionManager.Common.Interfaces.Security
{
    /// <summary>
    /// Encrypts and decrypts text for the current user (the settings file and the unencrypted data file).
    /// </summary>
    public interface IEncryptionAlgorythm
    {
        string Encrypt(string toEncrypt);
        string Decrypt(string toDecrypt);
    }
}
