/*
 * Fetches the connection-manager settings from the Secret Server endpoint
 * ConnectionManager/GetSettings using the shared HttpClient. Non-success responses go to
 * HandleResponseAsync first; the body text is then deserialized into a
 * ConnectionManagerSettingsResponse.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Base;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        private async Task<ConnectionManagerSettingsResponse> GetConnectionManagerSettingsAsync()
        {
            try
            {
                var responseMessage = await HttpClient.GetAsync("ConnectionManager/GetSettings").ConfigureAwait(false);
                if (!responseMessage.IsSuccessStatusCode)
                    await HandleResponseAsync(responseMessage).ConfigureAwait(false);

                var s = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                return ((IMvxTextSerializer)jsonConverter).DeserializeObject<ConnectionManagerSettingsResponse>(s);
            }
            catch (Exception ex)
            {
                // Every exception, whether from the request, the response handler or
                // deserialization, leaves as whatever MapToServiceException builds.
                throw MapToServiceException(ex);
            }
        }
    }
}
