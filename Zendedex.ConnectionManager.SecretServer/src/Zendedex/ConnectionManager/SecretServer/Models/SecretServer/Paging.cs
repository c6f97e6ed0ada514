using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// One page of records, as the server pages its lists (skip/take).
    /// </summary>
    public class Paging<T>
    {
        [JsonProperty("records", NullValueHandling = NullValueHandling.Ignore)]
        public List<T> Records { get; set; }
        [JsonProperty("hasNext", NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasNext { get; set; }
        [JsonProperty("total", NullValueHandling = NullValueHandling.Ignore)]
        public int? Total { get; set; }
        [JsonProperty("skip", NullValueHandling = NullValueHandling.Ignore)]
        public int? Skip { get; set; }
        [JsonProperty("take", NullValueHandling = NullValueHandling.Ignore)]
        public int? Take { get; set; }
    }
}
