using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// One page of launcher records.
    /// </summary>
    public class LaunchersResponse
    {
        [JsonProperty("records", NullValueHandling = NullValueHandling.Ignore)]
        public List<LauncherRecord> records { get; set; }
        [JsonProperty("hasNext", NullValueHandling = NullValueHandling.Ignore)]
        public bool hasNext { get; set; }
    }
}
