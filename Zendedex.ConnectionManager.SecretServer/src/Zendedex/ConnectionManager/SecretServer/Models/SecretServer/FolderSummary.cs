using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// A folder as the folder lists return it; ParentFolderId is -1 for a root folder.
    /// </summary>
    public class FolderSummary
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        [JsonProperty("folderName", NullValueHandling = NullValueHandling.Ignore)]
        public string FolderName { get; set; }
        [JsonProperty("folderPath", NullValueHandling = NullValueHandling.Ignore)]
        public string FolderPath { get; set; }
        [JsonProperty("parentFolderId", NullValueHandling = NullValueHandling.Ignore)]
        public int ParentFolderId { get; set; }
        [JsonProperty("folderTypeId", NullValueHandling = NullValueHandling.Ignore)]
        public int? FolderTypeId { get; set; }
    }
}
