using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Response holder for various types of information for processing sshkey based secrets
    /// </summary>
    public class SshSecretResponse : DialogResultResponse
    {
        public SshSecretResponse()
        {

        }
        /// <summary>
        /// Mirrors the request: a list for bulk results and a single entry for one secret.
        /// </summary>
        public List<SshSecret> Secrets { get; set; }
        public SshSecret Secret { get; set; }

    }
}
