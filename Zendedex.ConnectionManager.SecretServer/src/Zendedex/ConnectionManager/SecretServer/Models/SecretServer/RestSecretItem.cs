using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// One field of a secret (its value, and what kind of field it is).
    /// </summary>
    public class RestSecretItem
    {
        [JsonProperty("itemId", NullValueHandling = NullValueHandling.Ignore)]
        public int? ItemId { get; set; }
        [JsonProperty("fieldId", NullValueHandling = NullValueHandling.Ignore)]
        public int? FieldId { get; set; }
        [JsonProperty("fieldName", NullValueHandling = NullValueHandling.Ignore)]
        public string FieldName { get; set; }
        [JsonProperty("slug", NullValueHandling = NullValueHandling.Ignore)]
        public string Slug { get; set; }
        [JsonProperty("itemValue", NullValueHandling = NullValueHandling.Ignore)]
        public string ItemValue { get; set; }
        [JsonProperty("isNotes", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsNotes { get; set; }
        [JsonProperty("isList", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsList { get; set; }
        [JsonProperty("isPassword", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsPassword { get; set; }
        [JsonProperty("isFile", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsFile { get; set; }
    }
}
