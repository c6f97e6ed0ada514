using System.Security;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Used by a caller to request that a user unlock a secret
    /// </summary>
    public class UnlockSecretRequest
    {
        public UnlockSecretRequest()
        { 
        }

        public SecretServerSecret Secret { get; set; }
        /// <summary>
        /// The dialog gets the data provider directly, so it can reach the vault while unlocking.
        /// </summary>
        public ISecretServerDataProvider DataProvider { get; set; }
        public TicketSystem[] TicketSystems { get; set; }
        public SecretUser User { get; set; }
        /// <summary>
        /// When true the user must check out the secret before its data is returned.
        /// </summary>
        public bool IsCheckoutRequired { get; set; }
    }
}
