/*
 * Turns a string into a password-encrypted string and back; the module binds PasswordEncryptor to
 * it.
 */
using System.Security.Cryptography;

namespace Zendedex.ConnectionManager.LocalStorage
{
    public interface IEncryptStringAlgorithm
    {
        string EncryptWithPassword(string content, string password);
        string DecryptWithPassword(string content, string password);
    }
}
