/*
 * Exception whose message gives the folder's full path and id; a null folder throws while the
 * message is built.
 */
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Exceptions
{
    public class FolderNotExistException : ConnectionManagerException
    {
        public FolderNotExistException(SecretFolder folder) 
            : base($"Folder path:\"{folder.FullPath}\" id:\"{folder.Id}\" not exists")
        {
        }
    }
}
