using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The body of a new access request.
    /// </summary>
    public class SecretAccessCreateArgs
    {
        [JsonProperty("secretId", NullValueHandling = NullValueHandling.Ignore)]
        public int SecretId { get; set; }
        [JsonProperty("requestComment", NullValueHandling = NullValueHandling.Ignore)]
        public string RequestComment { get; set; }
        [JsonProperty("startDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? StartDate { get; set; }
        [JsonProperty("expirationDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ExpirationDate { get; set; }
        [JsonProperty("ticketNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string TicketNumber { get; set; }
        [JsonProperty("ticketSystemId", NullValueHandling = NullValueHandling.Ignore)]
        public int? TicketSystemId { get; set; }
    }
}
