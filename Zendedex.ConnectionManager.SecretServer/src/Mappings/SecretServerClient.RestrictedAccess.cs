/*
 * Sends three kinds of secret-access requests to the REST API through the shared HttpClient and
 * jsonConverter: closing an access session (PUT), fetching a summary of secrets filtered by
 * restricted item count (POST), and checking out one secret (POST). Each method follows the same
 * path: serialize any arguments, send, pass a non-success response to HandleResponseAsync, then
 * read the body and deserialize it into the result model. Any exception on that path is replaced
 * by the one MapToServiceException returns.
 */
using AutoMapper;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings {
    partial class SecretServerClient : ISecretServerRestApi {
        /// <summary>
        /// Sends args as the JSON body of a PUT and builds the result model from the response body.
        /// </summary>
        private async Task<SecretAccessActionResultModel> CloseSession(SecretAccessUpdateArgs args)
        {
            try
            {
                var requestJson = jsonConverter.SerializeObject(args);
                var content = new StringContent(requestJson, Encoding.UTF8, "application/json");
                var response = await HttpClient.PutAsync("/api/v1/secret-access", content).ConfigureAwait(false);
                // If HandleResponseAsync returns instead of throwing, the body of the failed
                // response is still read and deserialized below.
                if (!response.IsSuccessStatusCode)
                {
                    await HandleResponseAsync(response).ConfigureAwait(false);
                }
                // read response data asynchronously
                string responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return jsonConverter.DeserializeObject<SecretAccessActionResultModel>(responseJson);
            }
            catch (Exception ex)
            {
                // Exceptions raised by HandleResponseAsync also land here, so they too pass
                // through MapToServiceException.
                throw MapToServiceException(ex);
            }
        }

        private async Task<SecretSummary> FilterSecretsByRestrictedItemCount(string sessionKey, SecretRestrictedArgs secretRestrictedArgs)
        {
            try
            {
                var keyJson = jsonConverter.SerializeObject(secretRestrictedArgs);
                var content = new StringContent(keyJson, Encoding.UTF8, "application/json");
                // The session key goes in the searchKey query string, while the filter arguments
                // go in the body.
                var response = await HttpClient.PostAsync($"/api/v1/secrets/restricted-max?searchKey={sessionKey}", content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await HandleResponseAsync(response).ConfigureAwait(false);
                }
                // read response data asynchronously
                var responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                return jsonConverter.DeserializeObject<SecretSummary>(responseJson);
            }
            catch (Exception ex)
            {
                throw MapToServiceException(ex);
            }
        }

        private async Task<SecretResponseCodeModel> GetSecretResponseCodeModel(string secretId)
        {
            try
            {
                // The POST has no body, so the id in the path and checkout=true in the query are
                // all the request carries.
                var response = await HttpClient.PostAsync($"/api/v1/secrets/{secretId}?checkout=true", null).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await HandleResponseAsync(response).ConfigureAwait(false);
                }
                // read response data asynchronously
                var responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                return jsonConverter.DeserializeObject<SecretResponseCodeModel>(responseJson);
            }
            catch (Exception ex)
            {
               throw MapToServiceException(ex);
            }
        }
    }
}
