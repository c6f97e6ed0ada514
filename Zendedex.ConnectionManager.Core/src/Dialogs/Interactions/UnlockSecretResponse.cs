using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Response to a request for a user to unlock a secret
    /// </summary>
    public class UnlockSecretResponse : DialogResultResponse
    {
        public UnlockSecretResponse()
        {

        }

        public SecretData SecretData { get; set; }
        /// <summary>
        /// A SecureString so the password is not held as a plain managed string.
        /// </summary>
        public System.Security.SecureString Password { get; set; }
    }
}
