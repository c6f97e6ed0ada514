/*
 * Exposes an established Secret Server connection: HTTP client, user, connection manager settings,
 * HTTPS-bypass flag, a secret-state method flag and a launcher method version, plus Close.
 */
using System.Net.Http;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.SecretServer
{
    public interface ISecretServerConnection
    {
        HttpClient HttpClient { get; }
        SecretUser User { get; }
        ConnectionManagerSettings ConnectionManagerSettings { get; }
        void Close();
        bool BypassHttpsErrors { get; }
        bool IsSecretStateMethodAllowed { get; }
        int GetSecretLaunchersMethodVersion { get; }
    }
}
