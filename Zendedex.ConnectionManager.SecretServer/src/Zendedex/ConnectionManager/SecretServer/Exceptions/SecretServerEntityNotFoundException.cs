/*
 * Exception with a fixed message saying no entity was found for a path; the path itself is not
 * included.
 */
using System;
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerEntityNotFoundException : ConnectionManagerException
    {
        public SecretServerEntityNotFoundException()
            : base($"Entity not found for path.")
        {}

        public DateTime? ExpirationDate { get; }
    }
}
