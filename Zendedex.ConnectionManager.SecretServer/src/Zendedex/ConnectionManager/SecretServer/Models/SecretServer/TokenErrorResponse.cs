using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The token endpoint's refusal (OAuth 2 error body).
    /// </summary>
    public class TokenErrorResponse
    {
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string error { get; set; }
        [JsonProperty("error_description", NullValueHandling = NullValueHandling.Ignore)]
        public string error_description { get; set; }
    }
}
