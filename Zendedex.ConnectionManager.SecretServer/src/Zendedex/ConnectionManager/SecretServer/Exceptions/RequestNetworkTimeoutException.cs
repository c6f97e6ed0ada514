/*
 * Subtype with a fixed message about a response timeout and no inner exception.
 */
namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class RequestNetworkTimeoutException : RequestNetworkErrorException
    {
        public RequestNetworkTimeoutException()
            : base("Secret Server - Check network connection. Timeout waiting for a response.")
        {}
    }
}
