/*
 * An exception with a fixed user-facing message saying the CSV file lacks the expected structure.
 */
using Zendedex.ConnectionManager.Common.Exceptions;

namespace Zendedex.ConnectionManager.Core.Exceptions
{
    public class CsvParsingException : ConnectionManagerException
    {
        public CsvParsingException() : base("Your CSV file doesn't have the expected structure. Please follow the provided sample.") { }
    }
}
