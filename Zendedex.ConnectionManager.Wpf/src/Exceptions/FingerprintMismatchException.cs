/*
 * An exception that carries a message and an optional inner exception. It is visible only inside
 * its assembly, because the class has no access modifier.
 */
using System;

namespace Zendedex.ConnectionManager.Wpf.Exceptions
{
    class FingerprintMismatchException : Exception
    {
        public FingerprintMismatchException(string message)
            : base(message)
        {
        }

        public FingerprintMismatchException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
