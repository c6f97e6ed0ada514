/*
 * Pairs a template's identifier, held as a string, with its name.
 */
namespace Zendedex.ConnectionManager.SecretServer.Models
{
    public class SecretTemplate
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
