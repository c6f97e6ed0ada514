/*
 * Protects cached credential text with the Windows Data Protection API under the current user's
 * scope and stores the result as a hex string. Encrypt turns text into UTF-16 bytes, protects them
 * and writes each byte as two lowercase hex digits; Decrypt reverses those steps and returns null
 * after logging a warning if any step fails.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Interfaces.Security;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    /// <summary>
    /// Provides the ability to encrypt and decrypt cashed credentials data.
    /// </summary>
    internal class EncryptionAlgorythm : IEncryptionAlgorythm
    {
        private readonly IMvxLog log;

        public EncryptionAlgorythm(IMvxLogProvider logProvider)
        {
            log = logProvider.GetLogFor<EncryptionAlgorythm>();
        }

        public string Encrypt(string toEncrypt)
        {
            // Null input is encrypted as an empty string; with CurrentUser scope and no extra
            // entropy, only the same Windows user account can unprotect the result.
            var bytes = ProtectedData.Protect(Encoding.Unicode.GetBytes(toEncrypt ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return ToHexString(bytes);
        }

        public string Decrypt(string toDecrypt)
        {
            try
            {
                // Malformed hex throws inside this try, so it also ends in the null result below.
                var bytes = ProtectedData.Unprotect(FromHexString(toDecrypt), null, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(bytes);
            }
            catch (Exception ex)
            {
                log.Warn("Decryption failed.", ex);
                return null;
            }
        }

        private string ToHexString(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            // Each byte becomes two lowercase hex digits: bytes 0x0A and 0xFF give "0aff".
            return bytes.Aggregate(new StringBuilder(), (sb, b) => sb.AppendFormat("{0:x2}", b)).ToString();
        }

        /// <summary>
        /// Null or empty input yields an empty array instead of throwing.
        /// </summary>
        private byte[] FromHexString(string hexadecimal)
        {
            if (string.IsNullOrEmpty(hexadecimal))
            {
                return new byte[] { };
            }
            // Each byte needs two hex digits, so an odd length cannot be decoded.
            if ((hexadecimal.Length & 1) == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }

            int length = hexadecimal.Length;
            byte[] binary = new byte[length / 2];

            int i = 0;
            int j = 0;

            while (i < length)
            {
                // Reads two digits at a time: "0aff" has length 4 and fills a 2-byte array with
                // 0x0A and 0xFF.
                binary[j] = Convert.ToByte(hexadecimal.Substring(i, 2), 16);
                i += 2;
                j++;
            }

            return (binary);
        }
    }
}
