/*
 * Exception with a fixed message saying the user deleted the Secret Server repository connection,
 * followed by the repository name.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionDeletedionConfirmedByUserException : ConnectionManagerException
    {
        public ConnectionDeletedionConfirmedByUserException(string repositoryName)
            : base($"Connection to Secret Server repository Deleted by user - {repositoryName}")
        {
        }
    }
}
