/*
 * Base connection-type model carrying only a Name string; subclasses add fields.
 */
namespace Zendedex.ConnectionManager.Common.Models
{
    public class SecretRepositoryEntityConnectionType
    {
        public string Name { get; set; }
    }
}
