/*
 * Exception that routes its message through an interpolated string, so a null message becomes an
 * empty one.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class RequestAuthErrorException : ConnectionManagerException
    {
        public RequestAuthErrorException(string message)
            : base($"{message}")
        {

        }
    }
}
