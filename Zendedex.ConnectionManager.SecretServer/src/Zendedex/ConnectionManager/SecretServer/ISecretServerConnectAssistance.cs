/*
 * Declares connection steps that involve the user: creating a connection with their assistance,
 * updating a repository's connection and applying its settings, and handling a network failure,
 * which returns a bool.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.SecretServer
{
    public interface ISecretServerConnectAssistance
    {
        Task<ISecretServerConnection> CreateConnectionWithCustomerAssistance(SecretServerRepository secretServerRepository);
        Task<SecretServerRepository> UpdateSecretServerConnectionAndApplySettings(SecretServerRepository secretServerRepository);
        Task<bool> ProcessNetworkFailure(ISecretServerConnection secretServerConnection, SecretServerRepository secretServerRepository);
    }
}
