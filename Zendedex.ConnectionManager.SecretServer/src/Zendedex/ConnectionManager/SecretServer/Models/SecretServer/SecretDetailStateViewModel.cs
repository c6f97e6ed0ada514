using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// What a secret asks for before it can be viewed, and whether it is checked out.
    /// </summary>
    public class SecretDetailStateViewModel
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }
        [JsonProperty("secretState", NullValueHandling = NullValueHandling.Ignore)]
        public Zendedex.ConnectionManager.SecretServer.Models.SecretAccessRequired? SecretState { get; set; }
        [JsonProperty("isCheckedOut", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsCheckedOut { get; set; }
    }
}
