using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// A launcher of a secret (first version of the launcher list).
    /// </summary>
    public class LauncherRecord
    {
        [JsonProperty("launcherId", NullValueHandling = NullValueHandling.Ignore)]
        public int launcherId { get; set; }
        [JsonProperty("launcherName", NullValueHandling = NullValueHandling.Ignore)]
        public string launcherName { get; set; }
        [JsonProperty("application", NullValueHandling = NullValueHandling.Ignore)]
        public string application { get; set; }
        [JsonProperty("promptedField", NullValueHandling = NullValueHandling.Ignore)]
        public PromptedField promptedField { get; set; }
        [JsonProperty("restrictedHost", NullValueHandling = NullValueHandling.Ignore)]
        public bool restrictedHost { get; set; }
        [JsonProperty("restrictedHosts", NullValueHandling = NullValueHandling.Ignore)]
        public string[] restrictedHosts { get; set; }
        [JsonProperty("approvedList", NullValueHandling = NullValueHandling.Ignore)]
        public bool approvedList { get; set; }
        [JsonProperty("whiteList", NullValueHandling = NullValueHandling.Ignore)]
        public bool whiteList { get; set; }

        /// <summary>
        /// The field the launcher asks for before it starts.
        /// </summary>
        public class PromptedField
        {
            [JsonProperty("promptableField", NullValueHandling = NullValueHandling.Ignore)]
            public bool promptableField { get; set; }

            [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
            public string name { get; set; }
        }
    }
}
