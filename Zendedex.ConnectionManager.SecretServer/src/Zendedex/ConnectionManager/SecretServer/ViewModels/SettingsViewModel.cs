/*
 * Mutable settings: a Secret Server name and a port defaulting to 1999.
 */
namespace Zendedex.ConnectionManager.SecretServer.ViewModels
{
    public class SettingsViewModel
    {
        public string SecretServerName { get; set; }

        public int ActivePort { get; set; } = 1999;
    }
}
