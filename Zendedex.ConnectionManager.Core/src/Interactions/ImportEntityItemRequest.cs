/*
 * Payload carrying the path of the file to import.
 */
namespace Zendedex.ConnectionManager.Core.Interactions
{
    public class ImportEntityItemRequest
    {
        public string FilePath { get; set; }
    }
}
