using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The body that opens a restricted secret (comment, ticket, double-lock password) or checks it in.
    /// </summary>
    public class SecretRestrictedArgs
    {
        [JsonProperty("comment", NullValueHandling = NullValueHandling.Ignore)]
        public string Comment { get; set; }
        [JsonProperty("doubleLockPassword", NullValueHandling = NullValueHandling.Ignore)]
        public string DoubleLockPassword { get; set; }
        [JsonProperty("ticketNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string TicketNumber { get; set; }
        [JsonProperty("ticketSystemId", NullValueHandling = NullValueHandling.Ignore)]
        public int? TicketSystemId { get; set; }
        [JsonProperty("forceCheckIn", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ForceCheckIn { get; set; }
    }
}
