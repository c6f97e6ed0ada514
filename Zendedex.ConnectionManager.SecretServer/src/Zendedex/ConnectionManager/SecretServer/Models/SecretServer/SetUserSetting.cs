using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The body that stores a user setting.
    /// </summary>
    public class SetUserSetting
    {
        [JsonProperty("settingCode", NullValueHandling = NullValueHandling.Ignore)]
        public string SettingCode { get; set; }
        [JsonProperty("settingName", NullValueHandling = NullValueHandling.Ignore)]
        public string SettingName { get; set; }
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }
}
