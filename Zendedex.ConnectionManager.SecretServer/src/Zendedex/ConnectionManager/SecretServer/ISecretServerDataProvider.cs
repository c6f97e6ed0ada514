using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.SecretServer
{
    /// <summary>
    /// Reads a secret's data from a secrets server and handles its access rules (restricted access,
    /// access requests, check out and check in).
    /// </summary>
    public interface ISecretServerDataProvider
    {
        void AttachConnection(ISecretServerConnection connection);

        Task Connect(SecretRepository repository);

        Task<SecretData> GetSecretState(string secretId);

        Task<SecretData> GetSecretData(string secretId);

        Task<SecretData> GetRestrictedSecretData(RestrictSecret restrictSecret);

        Task<SecretData> CheckoutSecret(SecretServerSecret secret);

        Task CheckinSecret(string secretId);

        Task<IEnumerable<SecretTemplate>> GetSecretTemplates();

        Task<IEnumerable<TicketSystem>> GetTicketSystems();

        Task<AccessSecretResult> RequestSecretAccess(AccessSecret accessSecret);

        Task<IEnumerable<AccessSecretResult>> GetSecretAccessRequests(string secretId);

        Task<AccessSecretResult> CancelSecretAccessRequest(string secretAccessId);

        SecretUser GetCurrentUser();

        Task<ConnectionManagerSettings> GetConnectionManagerSettings();
    }
}
