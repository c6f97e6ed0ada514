/*
 * Exception with the same message text as ConnectionCanceledByUserException, so catch blocks must
 * tell the two apart by type.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionUnpublishedException : ConnectionManagerException
    {
        public ConnectionUnpublishedException(string repositoryName)
            : base($"Connection to Secret Server server Canceled - {repositoryName}")
        {
        }
    }
}
