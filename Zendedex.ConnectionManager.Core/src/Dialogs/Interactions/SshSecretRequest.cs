/*
 * Request data for an SSH secret dialog: user settings plus a list of SSH secrets and a single
 * secret, added to the base request.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Request payload for SSH related secrets
    /// </summary>
    public class SshSecretRequest : RepositoryEntityRequest
    {
        public SshSecretRequest()
        {

        }
        public UserSettings UserSettings { get; set; }
        /// <summary>
        /// Nothing in this class ties Secrets to Secret, so callers may set either or both.
        /// </summary>
        public List<SshSecret> Secrets { get; set; }
        public SshSecret Secret { get; set; }
    }
}
