/*
 * Requests access to a secret by posting the given restrictions as JSON, then returns a tuple
 * holding either the parsed secret or a bad-request description. A 400 reply is parsed straight
 * into the error; otherwise the body is read as a secret and, if that parse throws, as an array of
 * error details. Any exception is rethrown through MapToServiceException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        private async Task<Tuple<SecretModel, BadRequestResponse>> RequestSecret(string secretId, object restrictions)
        {
            try
            {
                var requestContent = new StringContent(jsonConverter.SerializeObject(restrictions), Encoding.UTF8, "application/json");
                // The secret id goes into the path as given, followed by a slash.
                var httpResponse = await HttpClient.PostAsync("/api/v1/secret-access-requests/" + secretId + "/", requestContent).ConfigureAwait(false);

                if (!httpResponse.IsSuccessStatusCode)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                    {
                        var errorText = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var badRequest = jsonConverter.DeserializeObject<BadRequestResponse>(errorText);

                        return new Tuple<SecretModel, BadRequestResponse>(null, badRequest);
                    }
                    else
                    {
                        // If HandleResponseAsync returns instead of throwing, control falls
                        // through to parsing the body below.
                        await HandleResponseAsync(httpResponse).ConfigureAwait(false);
                    }
                }

                var responseText = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                try
                {
                    var secretModel = jsonConverter.DeserializeObject<SecretModel>(responseText);

                    return new Tuple<SecretModel, BadRequestResponse>(secretModel, null);
                }
                catch
                {
                    // Only the first error detail is kept; its code and message are copied into a
                    // BadRequestResponse.
                    var legacyError = jsonConverter.DeserializeObject<ErrorDetail[]>(responseText)[0];
                    var mappedBadRequest = new BadRequestResponse() { ErrorCode = legacyError.Code, Message = legacyError.message };

                    return new Tuple<SecretModel, BadRequestResponse>(null, mappedBadRequest);
                }
            }
            catch (Exception ex)
            {
                throw MapToServiceException(ex);
            }
        }

    }
}
