/*
 * Holds two flags: one for saving server credentials and one for allowing local connections.
 */
namespace Zendedex.ConnectionManager.Common.Models
{
    public class ConnectionManagerSettings
    {
        public bool AllowSavingSecretServerCredentials { get; set; }
        public bool AllowLocalConnections { get; set; }
    }
}
