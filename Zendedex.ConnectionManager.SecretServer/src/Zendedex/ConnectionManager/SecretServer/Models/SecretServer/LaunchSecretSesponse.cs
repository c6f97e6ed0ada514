using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The launch answer; model holds the launched record (the name is spelled as its callers write it).
    /// </summary>
    public class LaunchSecretSesponse
    {
        [JsonProperty("model", NullValueHandling = NullValueHandling.Ignore)]
        public LaunchedSecretRecord model { get; set; }
    }
}
