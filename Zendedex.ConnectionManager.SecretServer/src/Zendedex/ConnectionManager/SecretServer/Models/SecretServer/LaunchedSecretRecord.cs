using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The server's answer to a launch: where the session service is and the session ids.
    /// </summary>
    public class LaunchedSecretRecord
    {
        [JsonProperty("apiVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string apiVersion { get; set; }
        [JsonProperty("guid", NullValueHandling = NullValueHandling.Ignore)]
        public string guid { get; set; }
        [JsonProperty("sessionGuid", NullValueHandling = NullValueHandling.Ignore)]
        public string sessionGuid { get; set; }
        [JsonProperty("launcherType", NullValueHandling = NullValueHandling.Ignore)]
        public string launcherType { get; set; }
        [JsonProperty("launcherTypeId", NullValueHandling = NullValueHandling.Ignore)]
        public int launcherTypeId { get; set; }
        [JsonProperty("encodedUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string encodedUrl { get; set; }
    }
}
