using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// The settings file: the user settings with the version and OS they were written by.
    /// </summary>
    public class SettingsContent
    {
        public string Version { get; set; }
        public OsType OsType { get; set; }
        public UserSettings UserSettings { get; set; }
    }
}
