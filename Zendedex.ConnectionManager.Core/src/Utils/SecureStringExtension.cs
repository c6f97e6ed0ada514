/*
 * Copies a plain string, one character at a time, into a new SecureString and returns it still
 * writable, since MakeReadOnly is not called.
 */
using System.Security;

namespace Zendedex.ConnectionManager.Core.Utils
{
    public static class SecureStringExtension
    {
        public static SecureString ToSecureString(this string plainString)
        {
            // A null input returns null instead of throwing, while an empty string returns an
            // empty SecureString.
            if (plainString == null)
            {
                return null;

            }
            var secureString = new SecureString();
            foreach (var c in plainString.ToCharArray())
            {
                secureString.AppendChar(c);
            }
        
            return secureString;
        }
    }
}
