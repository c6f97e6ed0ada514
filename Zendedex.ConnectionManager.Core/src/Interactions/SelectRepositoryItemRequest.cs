/*
 * Payload identifying the repository item to select by its id.
 */
namespace Zendedex.ConnectionManager.Core.Interactions
{
    public class SelectRepositoryItemRequest
    {
        public string RepositoryId { get; set; }
    }
}
