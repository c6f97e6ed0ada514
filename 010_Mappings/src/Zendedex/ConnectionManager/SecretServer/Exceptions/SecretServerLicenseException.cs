using System;
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerLicenseException : ConnectionManagerException
    {
        /// <summary>
        /// Has no setter or assignment here, so it is always null.
        /// </summary>
        public DateTime? ExpirationDate { get; }
    }
}
