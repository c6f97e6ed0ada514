using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// A secret as the secret lists return it.
    /// </summary>
    public class SecretSummary
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty("secretTemplateId", NullValueHandling = NullValueHandling.Ignore)]
        public int SecretTemplateId { get; set; }
        [JsonProperty("secretTemplateName", NullValueHandling = NullValueHandling.Ignore)]
        public string SecretTemplateName { get; set; }
        [JsonProperty("folderId", NullValueHandling = NullValueHandling.Ignore)]
        public int? FolderId { get; set; }
        [JsonProperty("active", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Active { get; set; }
        [JsonProperty("checkedOut", NullValueHandling = NullValueHandling.Ignore)]
        public bool? CheckedOut { get; set; }
        [JsonProperty("checkOutEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? CheckOutEnabled { get; set; }
        [JsonProperty("checkOutUserId", NullValueHandling = NullValueHandling.Ignore)]
        public int? CheckOutUserId { get; set; }
        [JsonProperty("isRestricted", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsRestricted { get; set; }
        [JsonProperty("lastAccessed", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastAccessed { get; set; }
        [JsonProperty("secretAlias", NullValueHandling = NullValueHandling.Ignore)]
        public string secretAlias { get; set; }
    }
}
