/*
 * Extends the base connection type with a TemplateId string alongside its inherited Name.
 */
namespace Zendedex.ConnectionManager.Common.Models
{
    public class SecretServerEntityConnectionType: SecretRepositoryEntityConnectionType
    {
        public string TemplateId { get; set; }
    }
}
