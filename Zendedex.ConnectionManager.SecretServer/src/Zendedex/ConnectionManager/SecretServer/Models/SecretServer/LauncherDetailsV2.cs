using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// A launcher of a secret (version 2 of the launcher list).
    /// </summary>
    public class LauncherDetailsV2
    {
        [JsonProperty("launcherId", NullValueHandling = NullValueHandling.Ignore)]
        public int? LauncherId { get; set; }
        [JsonProperty("launcherName", NullValueHandling = NullValueHandling.Ignore)]
        public string LauncherName { get; set; }
        [JsonProperty("application", NullValueHandling = NullValueHandling.Ignore)]
        public string Application { get; set; }
        [JsonProperty("promptedField", NullValueHandling = NullValueHandling.Ignore)]
        public PromptedFieldV2 PromptedField { get; set; }
        [JsonProperty("restrictedHost", NullValueHandling = NullValueHandling.Ignore)]
        public bool? RestrictedHost { get; set; }
        [JsonProperty("restrictedHosts", NullValueHandling = NullValueHandling.Ignore)]
        public List<CategorizedListSummary> RestrictedHosts { get; set; }
        [JsonProperty("approvedList", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ApprovedList { get; set; }

        /// <summary>
        /// The field the launcher asks for before it starts.
        /// </summary>
        public class PromptedFieldV2
        {
            [JsonProperty("promptableField", NullValueHandling = NullValueHandling.Ignore)]
            public bool? PromptableField { get; set; }

            [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
            public string Name { get; set; }
        }
    }
}
