/*
 * Pairs a text value with a category label, both settable strings.
 */
namespace Zendedex.ConnectionManager.Common.Models
{
    public sealed class CategorizedValue
    {
        public string Category { get; set; }
        public string Value { get; set; }
    }
}
