/*
 * Encryption and decryption are a pair built around one byte layout, and DeriveKeys feeds both.
 * Encryption writes salt, IV, MAC and cipher text in that order. Decryption slices them back from
 * an offset, checks the MAC over the IV plus cipher text, and only then decrypts. No state is kept
 * between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace App.LocalStorage
{
    /// <summary>
    /// AES-256 (CBC) encryption of text with a password, for the encrypted data file. The key and a
    /// MAC key come from the password and a random salt (PBKDF2); the result is Base64 of
    /// salt + IV + MAC + cipher text, so a wrong password is told apart from right one.
    /// </summary>
    internal static class AesPasswordCipher
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int MacSize = 32;
        private const int Iterations = 10000;

        public static string EncryptStringToBytes_Aes(string plainText, string password, byte[] salt)
        {
            if (plainText == null) throw new ArgumentNullException(nameof(plainText));
            // An empty password is rejected with the same ArgumentNullException as a null one.
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException(nameof(password));

            // Without a salt, a fresh random 16-byte one is made. A caller-given salt is used and
            // written out as passed.
            if (salt == null)
            {
                salt = new byte[SaltSize];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(salt);
                }
            }

            byte[] key, macKey;
            DeriveKeys(password, salt, out key, out macKey);

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // A new IV is generated each time, so the same text, password and salt still give
                // different output.
                aes.GenerateIV();
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                using (var stream = new MemoryStream())
                {
                    // The CryptoStream is closed before ToArray so that its final padded block
                    // reaches the memory stream. Example: empty text gives one 16-byte block,
                    // which makes 80 bytes with the salt, IV and MAC, or 108 Base64 characters.
                    using (var crypto = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    cipher = stream.ToArray();
                }

                byte[] mac;
                using (var hmac = new HMACSHA256(macKey))
                {
                    mac = hmac.ComputeHash(aes.IV.Concat(cipher).ToArray());
                }

                return Convert.ToBase64String(salt.Concat(aes.IV).Concat(mac).Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// offset is where the salt starts in the decoded bytes. Throws CryptographicException when
        /// the password does not fit the data.
        /// </summary>
        public static string DecryptStringFromBytes_Aes(string cipherText, string password, int offset)
        {
            if (cipherText == null) throw new ArgumentNullException(nameof(cipherText));
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException(nameof(password));

            var data = Convert.FromBase64String(cipherText);
            // With offset 0, the salt is bytes 0-15, the IV 16-31, the MAC 32-63 and the cipher
            // text everything from 64 on; output of the encrypt method above decodes with offset
            // 0. Take does not throw on short data, so short input fails later, either in key
            // derivation or at the MAC check.
            var salt = data.Skip(offset).Take(SaltSize).ToArray();
            var iv = data.Skip(offset + SaltSize).Take(IvSize).ToArray();
            var mac = data.Skip(offset + SaltSize + IvSize).Take(MacSize).ToArray();
            var cipher = data.Skip(offset + SaltSize + IvSize + MacSize).ToArray();

            byte[] key, macKey;
            DeriveKeys(password, salt, out key, out macKey);

            using (var hmac = new HMACSHA256(macKey))
            {
                var expected = hmac.ComputeHash(iv.Concat(cipher).ToArray());
                // The MAC is checked before any decryption. A wrong password or altered data
                // therefore ends here, instead of failing on padding or yielding garbage text.
                if (!expected.SequenceEqual(mac))
                {
                    throw new CryptographicException("The password does not fit the data.");
                }
            }

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                using (var stream = new MemoryStream(cipher))
                using (var crypto = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static void DeriveKeys(string password, byte[] salt, out byte[] key, out byte[] macKey)
        {
            using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                // Both keys come from one PBKDF2 stream, with the cipher key first. Changing that
                // order or the iteration count would make existing data impossible to decrypt.
                key = derive.GetBytes(32);
                macKey = derive.GetBytes(32);
            }
        }
    }
}
