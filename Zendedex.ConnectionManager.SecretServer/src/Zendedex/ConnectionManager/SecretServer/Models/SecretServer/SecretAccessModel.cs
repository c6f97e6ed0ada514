using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// An access request for a secret and its state.
    /// </summary>
    public class SecretAccessModel
    {
        [JsonProperty("secretAccessRequestId", NullValueHandling = NullValueHandling.Ignore)]
        public int? SecretAccessRequestId { get; set; }
        [JsonProperty("secretId", NullValueHandling = NullValueHandling.Ignore)]
        public int? SecretId { get; set; }
        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public Zendedex.ConnectionManager.SecretServer.Models.AccessRequestState? Status { get; set; }
        [JsonProperty("statusDescription", NullValueHandling = NullValueHandling.Ignore)]
        public string StatusDescription { get; set; }
        [JsonProperty("requestDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime RequestDate { get; set; }
        [JsonProperty("completed", NullValueHandling = NullValueHandling.Ignore)]
        public bool Completed { get; set; }
        [JsonProperty("errors", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Errors { get; set; }
    }
}
