using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The body of a change of an access request (e.g. cancel).
    /// </summary>
    public class SecretAccessUpdateArgs
    {
        [JsonProperty("secretAccessRequestId", NullValueHandling = NullValueHandling.Ignore)]
        public int SecretAccessRequestId { get; set; }
        [JsonProperty("secretId", NullValueHandling = NullValueHandling.Ignore)]
        public string SecretId { get; set; }
        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public SecretAccessModelStatus Status { get; set; }
    }
}
