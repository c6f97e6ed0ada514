using System.Net;
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    /// <summary>
    /// A request the server answered with an error status: the request, the status, the server's
    /// message and, when it sent one, its error code.
    /// </summary>
    public class SecretServerApiException : ConnectionManagerException
    {
        public SecretServerApiException(string request, HttpStatusCode statusCode, string message, string errorCode = null)
            : base(message)
        {
            Request = request;
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        public string Request { get; }

        public HttpStatusCode StatusCode { get; }

        public string ErrorCode { get; }
    }
}
