using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The answer of the folder and secret lookups: the total across pages and this page's items.
    /// </summary>
    public class LookupResultSummary
    {
        [JsonProperty("total", NullValueHandling = NullValueHandling.Ignore)]
        public int total { get; set; }
        [JsonProperty("folders", NullValueHandling = NullValueHandling.Ignore)]
        public List<LookupItem<FolderSummary>> folders { get; set; }
        [JsonProperty("secrets", NullValueHandling = NullValueHandling.Ignore)]
        public List<LookupItem<SecretSummary>> secrets { get; set; }

        /// <summary>
        /// One lookup hit; model holds the summary.
        /// </summary>
        public class LookupItem<T>
        {
            [JsonProperty("model", NullValueHandling = NullValueHandling.Ignore)]
            public T model { get; set; }
        }
    }
}
