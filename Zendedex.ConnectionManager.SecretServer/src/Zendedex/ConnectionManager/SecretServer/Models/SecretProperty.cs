/*
 * Describes one secret field: display name, slug name, value, and flags for multi-line, password
 * and list fields.
 */
namespace Zendedex.ConnectionManager.SecretServer.Models
{
    public class SecretProperty
    {
        public string Name { get; set; }
        public string FieldSlugName { get; set; }
        public string Value { get; set; }
        public bool IsMultyline { get; set; }
        public bool IsPassword { get; set; }
        public bool IsList { get; set; }
    }
}
