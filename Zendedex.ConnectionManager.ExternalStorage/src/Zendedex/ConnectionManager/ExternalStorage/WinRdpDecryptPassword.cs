using System;
using System.Security.Cryptography;
using System.Text;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Decrypts the password of an .rdp file ("password 51:b:" value): hexadecimal text of a DPAPI
    /// blob made for the current user from the UTF-16 password.
    /// </summary>
    public sealed class WinRdpDecryptPassword : IWinRdpDecryptPassword
    {
        public bool TryDecryptRdpPassword(string encPassword, out string password)
        {
            // Callers show the password column empty when it was not decrypted.
            password = string.Empty;
            var hex = encPassword?.Trim();
            if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
            {
                return false;
            }

            try
            {
                var blob = new byte[hex.Length / 2];
                for (var i = 0; i < blob.Length; i++)
                {
                    blob[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                }

                var data = ProtectedData.Unprotect(blob, null, DataProtectionScope.CurrentUser);
                password = Encoding.Unicode.GetString(data).TrimEnd('\0');
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                // Not hexadecimal, or protected for another user or machine.
                return false;
            }
        }
    }
}
