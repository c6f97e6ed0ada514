/*
 * Exception whose message gives the secret's full path and id; a null secret throws while the
 * message is built.
 */
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Exceptions
{
    public class SecretNotExistException : ConnectionManagerException
    {
        public SecretNotExistException(Secret secret)
            :base($"Secret path:\"{secret.FullPath}\" id:\"{secret.Id}\" not exists")
        {
        }
    }
}
