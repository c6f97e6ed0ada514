using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The settings the server gives this program; WindowsAuth stands for a server behind Windows authentication.
    /// </summary>
    public class ConnectionManagerSettingsResponse
    {
        [JsonProperty("allowLocalConnections", NullValueHandling = NullValueHandling.Ignore)]
        public bool allowLocalConnections { get; set; }
        [JsonProperty("allowSavingCredentials", NullValueHandling = NullValueHandling.Ignore)]
        public bool allowSavingCredentials { get; set; }
        [JsonProperty("errorCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorCode { get; set; }
        [JsonProperty("information", NullValueHandling = NullValueHandling.Ignore)]
        public ServerInformation Information { get; set; }

        /// <summary>
        /// Stands in for the reply of a server that answers with Windows authentication (401): its
        /// version is unknown.
        /// </summary>
        public const string WindowsAuth = "{\"information\":{\"version\":\"WindowsAuth\"}}";

        /// <summary>
        /// The server's own data.
        /// </summary>
        public class ServerInformation
        {
            [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
            public string Version { get; set; }
        }
    }
}
