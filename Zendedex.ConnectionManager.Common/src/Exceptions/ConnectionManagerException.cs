/*
 * Base exception for this program's errors; the second constructor keeps the causing exception as
 * InnerException.
 */
using System;

namespace Zendedex.ConnectionManager.Common.Exceptions
{
    public class ConnectionManagerException : Exception
    {
        public ConnectionManagerException(string message) : base(message)
        {
        }

        public ConnectionManagerException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
