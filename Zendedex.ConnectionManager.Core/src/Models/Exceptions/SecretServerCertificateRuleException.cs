using System;

namespace Zendedex.ConnectionManager.Core.Models.Exceptions
{
    /// <summary>
    /// The secret server's certificate breaks a rule the user has not accepted; shown to the user as a popup.
    /// </summary>
    public class SecretServerCertificateRuleException : Exception
    {
        public SecretServerCertificateRuleException(string message) : base(message)
        {
        }

        public SecretServerCertificateRuleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
