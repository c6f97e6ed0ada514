using System;
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerLicenseException : ConnectionManagerException
    {
        /// <summary>
        /// The server has no valid licence; expirationDate is the licence's end date, if it has one.
        /// </summary>
        public SecretServerLicenseException(DateTime? expirationDate)
            : base("Secret Server is not licensed.")
        {
            ExpirationDate = expirationDate;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public DateTime? ExpirationDate { get; }
    }
}
