/*
 * Provides Secret Server connections per repository: a shared one, optionally forcing reconnection
 * or marked as after a network failure, or one the caller owns. Connections can be published,
 * unpublished and checked, and a token login URL built.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.SecretServer
{
    public interface ISecretServerConnectionManager
    {
        Task<ISecretServerConnection> GetSharedConnection(SecretServerRepository repository, bool forceReconnect = false, bool isNetworkFailure = false);
        Task<ISecretServerConnection> CreateOwnConnection(SecretServerRepository repository);
        Task<string> CreateSecretServerLoginUsingTokenUrl(SecretServerRepository repository);
        Task PublishConnection(SecretServerRepository repository, ISecretServerConnection connection);
        Task UnpublishConnection(SecretServerRepository repository);
        Task<bool> CheckConnection(ISecretServerConnection connection);
    }
}
