/*
 * Exception that passes a caller-supplied message unchanged to its base and adds no text.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class ConnectionErrorFromServerException : ConnectionManagerException
    {
        public ConnectionErrorFromServerException(string message) : base(message)
        {
        }
    }
}
