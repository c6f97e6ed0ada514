/*
 * Request carrying only the name of the entity to export.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class ExportEntityRequest
    {
        public string EntityName { get; set; }
    }
}
