using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The internals answer for a secret: the secret and its launchers (with their recording flag).
    /// </summary>
    public class SecretInternalResponse
    {
        [JsonProperty("secret", NullValueHandling = NullValueHandling.Ignore)]
        public SecretInternal secret { get; set; }
        [JsonProperty("launchers", NullValueHandling = NullValueHandling.Ignore)]
        public List<InternalLauncher> launchers { get; set; }

        /// <summary>
        /// A launcher of the secret; isRecorded tells whether its sessions are recorded.
        /// </summary>
        public class InternalLauncher
        {
            [JsonProperty("typeId", NullValueHandling = NullValueHandling.Ignore)]
            public int typeId { get; set; }

            [JsonProperty("isRecorded", NullValueHandling = NullValueHandling.Ignore)]
            public bool? isRecorded { get; set; }
        }
    }
}
