/*
 * An exception with a fixed user-facing message saying the user lacks the role or permission.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.Core.Exceptions
{
    public class SecretAccessDeniedException : ConnectionManagerException
    {
        public SecretAccessDeniedException() : base("You do not have the required role/permission to perform that operation.") { }
    }
}
