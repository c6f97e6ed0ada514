using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The body that launches a secret with one of its launchers.
    /// </summary>
    public class LaunchSecretArgs
    {
        [JsonProperty("secretId", NullValueHandling = NullValueHandling.Ignore)]
        public int SecretId { get; set; }
        [JsonProperty("launcherId", NullValueHandling = NullValueHandling.Ignore)]
        public int? LauncherId { get; set; }
        [JsonProperty("promptFieldValue", NullValueHandling = NullValueHandling.Ignore)]
        public string PromptFieldValue { get; set; }
    }
}
