/*
 * Exception with a fixed message reporting failed Secret Server TLS validation, advising a check
 * of the web application's TLS configuration.
 */
using Zendedex.ConnectionManager.Common.Exceptions;


namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerTlsValidationException : ConnectionManagerException
    {
        public SecretServerTlsValidationException()
            : base("Secret Server TLS Validation Failed. Check Secret Server web applications TLS Configuration")
        { }
    }
}
