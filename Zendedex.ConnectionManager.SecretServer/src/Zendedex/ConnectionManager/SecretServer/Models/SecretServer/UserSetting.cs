using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// A stored user setting.
    /// </summary>
    public class UserSetting
    {
        [JsonProperty("settingCode", NullValueHandling = NullValueHandling.Ignore)]
        public string SettingCode { get; set; }
        [JsonProperty("settingName", NullValueHandling = NullValueHandling.Ignore)]
        public string SettingName { get; set; }
        [JsonProperty("settingValue", NullValueHandling = NullValueHandling.Ignore)]
        public string SettingValue { get; set; }
    }
}
