/*
 * Adapts AesPasswordCipher to IEncryptStringAlgorithm. Any exception or null result from
 * encryption or decryption becomes InvalidStorageFileOrPasswordException, so callers handle one
 * failure type.
 */
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Exceptions;

using System;

namespace App.LocalStorage
{
    class PasswordEncryptor : IEncryptStringAlgorithm
    {
        public PasswordEncryptor()
        {
        }

        public string DecryptWithPassword(string content, string password)
        {
            string stringContent = null;
            try
            {
                // An exception leaves stringContent null, so a wrong password and corrupt data
                // raise the same exception below.
                stringContent = AesPasswordCipher.DecryptStringFromBytes_Aes(content, password, 0);
            }
            catch (Exception)
            {
            }

            if (stringContent == null)
                throw new InvalidStorageFileOrPasswordException();
            return stringContent;
        }

        public string EncryptWithPassword(string content, string password)
        {
            string stringContent = null;
            try
            {
                // Encryption failures are collapsed the same way, even though no password check is
                // involved.
                stringContent = AesPasswordCipher.EncryptStringToBytes_Aes(content, password, null);
            }
            catch (Exception)
            {
            }

            if (stringContent == null)
                throw new InvalidStorageFileOrPasswordException();
            return stringContent;
        }
    }
}
