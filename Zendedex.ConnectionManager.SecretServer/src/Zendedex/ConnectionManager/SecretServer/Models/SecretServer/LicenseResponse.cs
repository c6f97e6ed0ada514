using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The server's licence status.
    /// </summary>
    public class LicenseResponse
    {
        [JsonProperty("isLicensed", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsLicensed { get; set; }
        [JsonProperty("licenseEndDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LicenseEndDate { get; set; }
    }
}
