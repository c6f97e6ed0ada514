using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// One field of a secret as the internals endpoint lists it.
    /// </summary>
    public class SecretCore
    {
        [JsonProperty("itemId", NullValueHandling = NullValueHandling.Ignore)]
        public int itemId { get; set; }
        [JsonProperty("fieldId", NullValueHandling = NullValueHandling.Ignore)]
        public int fieldId { get; set; }
        [JsonProperty("fieldName", NullValueHandling = NullValueHandling.Ignore)]
        public string fieldName { get; set; }
        [JsonProperty("slug", NullValueHandling = NullValueHandling.Ignore)]
        public string slug { get; set; }
        [JsonProperty("itemValue", NullValueHandling = NullValueHandling.Ignore)]
        public string itemValue { get; set; }
    }
}
