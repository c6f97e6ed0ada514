/*
 * One secret read from an external source: its type, its named property values, and lists of
 * values that were defaulted or wrong.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    public sealed class ExternalSecret
    {
        public SecretType Type { get; set; }

        public Dictionary<string, object> PropertyValues { get; set; }
        public List<string> DefaultValues{ get; set; }
        public List<string> WrongValues { get; set; }
    }
}
