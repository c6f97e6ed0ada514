using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// A ticket system the server knows.
    /// </summary>
    public class TicketSystemModel
    {
        [JsonProperty("ticketSystemId", NullValueHandling = NullValueHandling.Ignore)]
        public int TicketSystemId { get; set; }
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty("isDefault", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsDefault { get; set; }
        [JsonProperty("forceRequireTicketNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int? ForceRequireTicketNumber { get; set; }
        [JsonProperty("displayMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayMessage { get; set; }
        [JsonProperty("active", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Active { get; set; }
    }
}
