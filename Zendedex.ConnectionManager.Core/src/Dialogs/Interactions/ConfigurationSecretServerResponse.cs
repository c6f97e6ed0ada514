/*
 * Dialog result plus flags to open the create or edit secret-server dialog, and a repository id.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class ConfigurationSecretServerResponse : DialogResultResponse
    {
        public bool OpenCreateSecretServerDialog { get; set; }
        public bool OpenEditSecretServerDialog { get; set; }
        public string RepositoryId { get; set; }
    }
}
