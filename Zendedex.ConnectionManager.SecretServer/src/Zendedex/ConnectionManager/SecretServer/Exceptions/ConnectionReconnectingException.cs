/*
 * Exception whose message says the Secret Server repository is reconnecting, followed by the given
 * repository name.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionReconnectingException : ConnectionManagerException
    {
        public ConnectionReconnectingException(string repositoryName)
        : base($"Reconnecting to Secret Server repository. {repositoryName}")
        {}
    }
}
