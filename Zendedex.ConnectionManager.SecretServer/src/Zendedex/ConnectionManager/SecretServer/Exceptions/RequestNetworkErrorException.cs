/*
 * Exception with two constructors and a base class for the SSL and timeout subtypes. The first
 * puts a check-network-connection prefix before the wrapped exception's message and keeps that
 * exception as the inner one. The second passes its message through unchanged.
 */
using System;
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class RequestNetworkErrorException : ConnectionManagerException
    {
        public RequestNetworkErrorException(Exception exception)
            : base($"Secret Server - Check network connection. {exception.Message}", exception)
        {}

        public RequestNetworkErrorException(string message)
            : base(message)
        {}
    }
}
