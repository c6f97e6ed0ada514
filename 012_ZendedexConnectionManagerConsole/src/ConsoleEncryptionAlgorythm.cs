using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Zendedex.ConnectionManager.Common.Interfaces.Security;

namespace Zendedex.ConnectionManager.Console
{
    /// <summary>
    /// The WPF program's encryption of cached credentials (its EncryptionAlgorythm) without its WPF
    /// assembly: DPAPI for the current user over the UTF-16 bytes, as lowercase hex.
    /// </summary>
    internal sealed class ConsoleEncryptionAlgorythm : IEncryptionAlgorythm
    {
        public string Encrypt(string toEncrypt)
        {
            var bytes = ProtectedData.Protect(Encoding.Unicode.GetBytes(toEncrypt ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Null when the text is not hex or can't be unprotected (data of another user).
        /// </summary>
        public string Decrypt(string toDecrypt)
        {
            var hex = toDecrypt ?? string.Empty;
            if (hex.Length % 2 == 1)
            {
                return null;
            }
            try
            {
                var bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                return Encoding.Unicode.GetString(ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
