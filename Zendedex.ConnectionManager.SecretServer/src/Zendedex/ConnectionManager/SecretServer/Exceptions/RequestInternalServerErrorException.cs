/*
 * Exception that only forwards its message by interpolation, so null arrives as an empty string.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class RequestInternalServerErrorException : ConnectionManagerException
    {
        public RequestInternalServerErrorException(string message)
            : base($"{message}")
        {

        }
    }
}
