/*
 * Fetches secrets and launch records from the server's REST API as part of the client class.
 * GetSecret uses the class's shared HttpClient. Launch builds a short-lived client that copies the
 * shared client's base address, timeout and token, so it can pick its own certificate handling.
 * Both GetSecret overloads turn a 400 reply, or a success body that is really an error array, into
 * the second tuple item instead of throwing. Other non-success replies go to HandleResponseAsync,
 * and any exception is rethrown through MapToServiceException.
 */
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Text;
using Zendedex.ConnectionManager.SecretServer.Models;
using AutoMapper;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MvvmCross.Plugin.Json;
using MvvmCross.Base;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        #region Public methods

        /// <summary>
        /// userName is posted as the secretId form field and password as sessionId. An empty value
        /// in either throws ArgumentException before any request is built, and that exception is
        /// not mapped.
        /// </summary>
        public async Task<LaunchedSecretRecord> Launch(string userName, string password, string extraFieldName, string extraFieldValue, bool skipCertificateValidation)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("secretId");

            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("sessionId");

            HttpClient client = null;
            HttpClientHandler handler = null;

            try
            {
                // If the shared client has no Authorization header, this dereferences null. The
                // resulting exception is caught below and mapped like any other failure.
                var authToken = HttpClient.DefaultRequestHeaders.Authorization.Parameter;
                var baseAddress = HttpClient.BaseAddress;

                // The handler is assigned inside the expression so the finally block can dispose
                // it. It stays null on the default-client path.
                client = skipCertificateValidation
                    ? new HttpClient(handler = new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = (sender, cert, chain, errors) => { return true; }
                    })
                    : new HttpClient();

                client.BaseAddress = (baseAddress);
                client.Timeout = HttpClient.Timeout;
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(WebRequestContentType.JSON));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(WebRequestContentType.TEXT_PLAIN));
                // The new client sends the shared client's token parameter under the Basic scheme,
                // along with JSON and plain-text Accept types.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);

                var formFields = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("secretId", userName),
                    new KeyValuePair<string, string>("sessionId", password)
                };

                // With extraFieldName "otp" and extraFieldValue "123", the form gets otp=123 and
                // manualNonceParameter=123 in addition to secretId and sessionId. An empty value
                // adds neither field.
                if (!string.IsNullOrEmpty(extraFieldValue))
                {
                    formFields.Add(new KeyValuePair<string, string>(extraFieldName, extraFieldValue));
                    formFields.Add(new KeyValuePair<string, string>("manualNonceParameter", extraFieldValue));
                }

                var formContent = new FormUrlEncodedContent(formFields);

                using (var response = await client.PostAsync("api/v1/secrets/launch", formContent).ConfigureAwait(false))
                {
                    // If HandleResponseAsync returns rather than throws, execution continues and
                    // the body is still read and deserialized as a launch response.
                    if (!response.IsSuccessStatusCode)
                    {
                        await HandleResponseAsync(response).ConfigureAwait(false);
                    }

                    var responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Only the model of the wrapper is returned to the caller.
                    return jsonConverter.DeserializeObject<LaunchSecretSesponse>(responseJson).model;
                }
            }
            catch (Exception caughtException) { throw MapToServiceException(caughtException); }
            finally
            {
                // Runs on success and failure alike, so the per-call client and handler never
                // outlive this method.
                handler?.Dispose();
                client?.Dispose();
            }
        }

        /// <summary>
        /// Returns exactly one non-null tuple item: the secret, or the server's error description.
        /// </summary>
        public async Task<Tuple<SecretModel, BadRequestResponse>> GetSecret(string secretId)
        {
            if (string.IsNullOrEmpty(secretId))
                throw new ArgumentException(nameof(secretId));

            try
            {
                using (var httpResponse = await HttpClient.GetAsync($"api/v1/secrets/{secretId}").ConfigureAwait(false))
                {
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        // Only status 400 is read as a BadRequestResponse and returned. Every
                        // other non-success code is passed to HandleResponseAsync.
                        if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                        {
                            var badRequest = jsonConverter.DeserializeObject<BadRequestResponse>(await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false));

                            return new Tuple<SecretModel, BadRequestResponse>(null, badRequest);
                        }

                        await HandleResponseAsync(httpResponse).ConfigureAwait(false);
                    }

                    var bodyText = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // A success body that does not parse as SecretModel is retried as an
                    // ErrorDetail array, and its first entry becomes the BadRequestResponse. An
                    // empty array, or a body that is neither shape, throws inside this catch, and
                    // the outer catch then maps that exception.
                    try
                    {
                        var secretModel = jsonConverter.DeserializeObject<SecretModel>(bodyText);
                        return new Tuple<SecretModel, BadRequestResponse>(secretModel, null);
                    }
                    catch
                    {
                        var legacyError = jsonConverter.DeserializeObject<ErrorDetail[]>(bodyText)[0];
                        var mappedBadRequest = new BadRequestResponse
                        {
                            ErrorCode = legacyError.Code,
                            Message = legacyError.message
                        };

                        return new Tuple<SecretModel, BadRequestResponse>(null, mappedBadRequest);
                    }
                }
            }
            catch (Exception caughtException)
            {
                throw MapToServiceException(caughtException);
            }
        }

        /// <summary>
        /// Same result handling as the overload above, but POSTs the restrictions as a UTF-8 JSON
        /// body to the same secret path.
        /// </summary>
        public async Task<Tuple<SecretModel, BadRequestResponse>> GetSecret(string secretId, SecretRestrictedArgs restrictions)
        {
            if (string.IsNullOrEmpty(secretId))
                throw new ArgumentException(nameof(secretId));

            try
            {
                // The restrictions are serialized by the class's jsonConverter exactly as given,
                // before the request is created.
                var json = jsonConverter.SerializeObject(restrictions);
                using (var requestContent = new StringContent(json, Encoding.UTF8, "application/json"))
                using (var httpResponse = await HttpClient.PostAsync($"api/v1/secrets/{secretId}", requestContent).ConfigureAwait(false))
                {
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                        {
                            var badRequest = jsonConverter.DeserializeObject<BadRequestResponse>(await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false));

                            return new Tuple<SecretModel, BadRequestResponse>(null, badRequest);
                        }

                        await HandleResponseAsync(httpResponse).ConfigureAwait(false);
                    }

                    var responseText = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    try
                    {
                        var secretModel = jsonConverter.DeserializeObject<SecretModel>(responseText);
                        return new Tuple<SecretModel, BadRequestResponse>(secretModel, null);
                    }
                    catch
                    {
                        // Same fallback as in the other overload: only the first element of the
                        // error array is kept.
                        var legacyError = jsonConverter.DeserializeObject<ErrorDetail[]>(responseText)[0];
                        var mappedBadRequest = new BadRequestResponse
                        {
                            ErrorCode = legacyError.Code,
                            Message = legacyError.message
                        };

                        return new Tuple<SecretModel, BadRequestResponse>(null, mappedBadRequest);
                    }
                }
            }
            catch (Exception caughtException) { throw MapToServiceException(caughtException); }
        }
        #endregion
    }

}
