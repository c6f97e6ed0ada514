using System;
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.DTO
{
    /// <summary>
    /// Finds connections met twice in one import: the same name for the same host. It remembers
    /// every connection it was shown, so each import takes a new instance.
    /// </summary>
    public class DuplicateSecretValidation
    {
        private readonly HashSet<string> _seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True when a connection with the same name and host was shown before; the connection is
        /// remembered either way.
        /// </summary>
        public bool IsDuplicate(Secret secret)
        {
            return !_seen.Add($"{secret.Type}|{secret.Name}|{FieldValidation.Host(secret)}");
        }
    }
}
