/*
 * Handles access to a vault server secret. It covers requesting access, unlocking with secret
 * data, cancelling an access request, a guided access wizard and check-in.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface ISecretServerSecretManager
    {
        Task<SecretData> AccessSecret(SecretServerSecret secret);
        Task<SecretData> UnlockSecret(SecretServerSecret secret, SecretData secretData);
        Task<SecretData> CancelSecretAccessRequest(SecretServerSecret secret);

        Task<SecretServerSecret> AccessSecretWizard(SecretServerSecret secret);

        Task CheckinSecret(SecretServerSecret secret);
    }
}
