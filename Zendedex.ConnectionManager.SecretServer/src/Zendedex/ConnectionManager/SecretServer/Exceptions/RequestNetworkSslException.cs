/*
 * Subtype that forwards its message unchanged and carries no inner exception.
 */
namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class RequestNetworkSslException : RequestNetworkErrorException
    {
        public RequestNetworkSslException(string message)
            : base(message)
        {}   
    }
}
