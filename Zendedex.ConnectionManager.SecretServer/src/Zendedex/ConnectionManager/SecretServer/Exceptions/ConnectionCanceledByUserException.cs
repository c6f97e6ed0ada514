/*
 * Exception whose message reports a canceled Secret Server connection and appends the repository
 * name; it adds no members.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionCanceledByUserException : ConnectionManagerException
    {
        public ConnectionCanceledByUserException(string repositoryName)
            : base($"Connection to Secret Server server Canceled - {repositoryName}")
        {
        }
    }
}
