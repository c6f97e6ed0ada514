using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The server version answer; url is set by the client to the base address it asked.
    /// </summary>
    public class VersionResponse
    {
        [JsonProperty("success", NullValueHandling = NullValueHandling.Ignore)]
        public bool success { get; set; }
        [JsonProperty("model", NullValueHandling = NullValueHandling.Ignore)]
        public VersionModel model { get; set; }
        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        public string url { get; set; }

        /// <summary>
        /// The version text, e.g. "11.0.0".
        /// </summary>
        public class VersionModel
        {
            [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
            public string version { get; set; }
        }
    }
}
