using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The body that marks a secret as favorite or not.
    /// </summary>
    public class FavoriteSecretArgs
    {
        [JsonProperty("isFavorite", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFavorite { get; set; }
    }
}
