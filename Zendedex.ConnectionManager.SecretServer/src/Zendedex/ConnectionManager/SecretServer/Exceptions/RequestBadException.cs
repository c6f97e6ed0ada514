/*
 * Exception that passes its message through interpolation, turning a null message into an empty
 * string.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class RequestBadException : ConnectionManagerException
    {
        public RequestBadException(string message)
            : base($"{message}")
        {

        }
    }
}
