/*
 * Exception whose message puts the repository's Name in the path slot, next to its Id; a null
 * repository throws while the message is built.
 */
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Exceptions
{
    public class RepositoryNotExistException : ConnectionManagerException
    {
        public RepositoryNotExistException(SecretRepository repository)
            :base($"Repository path:\"{repository.Name}\" id:\"{repository.Id}\" not exists")
        {
        }
    }
}
