using System;
using System.Security.Cryptography;
using System.Text;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Makes the access key of imported entries from a seed (the target repository's id): the same
    /// seed always gives the same key, so entries imported into one repository share it.
    /// </summary>
    public sealed class PasswordProtection
    {
        public string CreateAccessKey(string seed)
        {
            if (seed == null)
                throw new ArgumentNullException(nameof(seed));

            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(seed)));
            }
        }
    }
}
