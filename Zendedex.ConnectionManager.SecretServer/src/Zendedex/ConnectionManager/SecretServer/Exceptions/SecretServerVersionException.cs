/*
 * Exception that uses the given version string itself as the whole message.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.SecretServer.Exceptions
{
    public class SecretServerVersionException : ConnectionManagerException
    {
        public SecretServerVersionException(string version) : base(version)
        {
        }
    }
}
