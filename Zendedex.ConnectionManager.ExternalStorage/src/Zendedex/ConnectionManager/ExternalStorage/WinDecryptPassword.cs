using System;
using System.Security.Cryptography;
using System.Text;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Decrypts the passwords of an RDCMan file: base64 text of a DPAPI blob made for the current
    /// user from the UTF-16 password and its terminating null.
    /// </summary>
    public sealed class WinDecryptPassword : IWinDecryptPassword
    {
        public bool TryDecryptRdcMan(string encPassword, out string password)
        {
            // Callers show the password column empty when it was not decrypted.
            password = string.Empty;
            if (string.IsNullOrWhiteSpace(encPassword))
            {
                return false;
            }

            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(encPassword), null, DataProtectionScope.CurrentUser);
                password = Encoding.Unicode.GetString(data).TrimEnd('\0');
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                // Not base64, or protected for another user or machine.
                return false;
            }
        }
    }
}
