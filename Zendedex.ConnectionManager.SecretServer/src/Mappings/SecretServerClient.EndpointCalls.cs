/*
 * Wraps the secret server's REST endpoints. Each public method opens its own client from
 * GetClient, sends a GET, POST, PUT or OPTIONS request to a path mostly taken from Endpoints,
 * reads the body as a string, and on a success status deserializes it with Newtonsoft.Json.
 * Failure handling differs by method: some return null, some return a tuple with a
 * BadRequestResponse, some return a model with an error message, and one throws. Private helpers
 * turn error responses into SecretServerApiException and map transport exceptions to the library's
 * network exception types.
 */
#nullable disable
using AutoMapper;
using MvvmCross.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Converters;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        /// <summary>
        /// Uses a literal relative path rather than Endpoints. Any non-success status gives null,
        /// so callers must tell null apart from an empty sequence; the body is read on failure but
        /// discarded.
        /// </summary>
        public async Task<IEnumerable<TicketSystemModel>> GetTicketSystems()
        {
            string responseContent;
            // The using declaration disposes the client when the method returns, so every call
            // creates and disposes its own client.
            using var client = this.GetClient();
            var requestUri = "ticket-systems";
            var response = await client.GetAsync(requestUri);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<IEnumerable<TicketSystemModel>>(responseContent);
            }
            return null;
        }
        public async Task<LaunchedSecretRecord> LaunchSecret(LaunchSecretArgs args)
        {
            // A zero SecretId is rejected the same way as a null args, so an id of zero is never
            // sent to the launch endpoint.
            if (args == null || args.SecretId == 0)
            {
                throw new ArgumentNullException(nameof(args));
            }

            string responseContent;
            using var client = this.GetClient();
            // UnicodeEncoding.UTF8 resolves to the inherited Encoding.UTF8, so the JSON body is
            // UTF-8, not UTF-16.
            var httpContent = new StringContent(JsonConvert.SerializeObject(args), UnicodeEncoding.UTF8, Constants.ContentType);
            var requestUri = Endpoints.GetLaunchEndpoint();
            var response = await client.PostAsync(requestUri, httpContent);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<LaunchedSecretRecord>(responseContent);
            }
            return null;
        }
        /// <summary>
        /// This overload sends no body. Every launch parameter goes into the URI built by
        /// GetDirectLaunchEndpoint and is sent as a GET, with the same null-on-failure result.
        /// </summary>
        public async Task<LaunchedSecretRecord> LaunchSecret(string domain, string machine, string managedmachine, string strhostname, bool isssl)
        {
            string responseContent;
            using var client = this.GetClient();
            var requestUri = Endpoints.GetDirectLaunchEndpoint(domain, machine, managedmachine, strhostname, isssl);
            var response = await client.GetAsync(requestUri);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<LaunchedSecretRecord>(responseContent);
            }
            return null;
        }

        /// <summary>
        /// On success Item1 holds the secret and Item2 is null. Otherwise Item1 is null and Item2
        /// carries the numeric status and raw body; for example, a 404 with body "Not found" gives
        /// (null, {StatusCode = 404, Message = "Not found"}).
        /// </summary>
        public async Task<Tuple<SecretModel, BadRequestResponse>> GetSecretModel(string secretId)
        {
            string responseContent;
            using var client = this.GetClient();
            var requestUri = Endpoints.GetSecretEndpoint(secretId);
            var response = await client.GetAsync(requestUri);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // The key is the base key and the id joined by an underscore, so id "42" gives
                // "<base>_42". It is added before deserializing, so it is recorded even if
                // deserialization then throws.
                CachedResponseTimes.AddCacheEntry($"{ApiCallKeys.SecretCallIdKeyBase}_{secretId}");
                var secret = JsonConvert.DeserializeObject<SecretModel>(responseContent);
                return new Tuple<SecretModel, BadRequestResponse>(secret, null);
            }

            return new Tuple<SecretModel, BadRequestResponse>(null, new BadRequestResponse
            {
                StatusCode = (int)response.StatusCode,
                Message = responseContent
            });
        }

        /// <summary>
        /// Same tuple result as GetSecretModel, but it POSTs args to the restricted endpoint and
        /// adds no cache entry.
        /// </summary>
        public async Task<Tuple<SecretModel, BadRequestResponse>> UpdateRestrictedSecret(string secretId, SecretRestrictedArgs args)
        {
            string responseContent;
            using var client = this.GetClient();
            var requestUri = Endpoints.GetSecretRestrictedEndpoint(secretId);
            var response = await client.PostAsync(requestUri, new StringContent(JsonConvert.SerializeObject(args), UnicodeEncoding.UTF8, Constants.ContentType));
            responseContent = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                var secret = JsonConvert.DeserializeObject<SecretModel>(responseContent);
                return new Tuple<SecretModel, BadRequestResponse>(secret, null);
            }

            return new Tuple<SecretModel, BadRequestResponse>(null, new BadRequestResponse
            {
                StatusCode = (int)response.StatusCode,
                Message = responseContent
            });
        }

        /// <summary>
        /// Failure returns a non-null model whose Errors holds a fixed message and drops the
        /// server's body, so callers must check Errors rather than null.
        /// </summary>
        public async Task<SecretAccessModel> CreateSecretAccess(SecretAccessCreateArgs args)
        {
            string responseContent;
            using var client = this.GetClient();
            var httpContent = new StringContent(JsonConvert.SerializeObject(args), UnicodeEncoding.UTF8, Constants.ContentType);
            var requestUri = Endpoints.GetShareEndpoint();
            var response = await client.PostAsync(requestUri, httpContent);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<SecretAccessModel>(responseContent);
            }
            return new SecretAccessModel { Errors = new string[] { "Failed to share secret" } };
        }

        /// <summary>
        /// Failure returns an empty list, so a secret with no accesses and a failed call look the
        /// same to the caller.
        /// </summary>
        public async Task<IEnumerable<SecretAccessModel>> GetSecretAccesses(string secretId)
        {
            string responseContent;
            using var client = this.GetClient();
            var requestUri = Endpoints.GetSecretAccessListEndpoint(secretId);
            var response = await client.GetAsync(requestUri);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<IEnumerable<SecretAccessModel>>(responseContent);
            }
            return new List<SecretAccessModel>();
        }

        /// <summary>
        /// args must be non-null because its SecretId is read to build the URI before any request
        /// is sent. This is the only PUT in the class.
        /// </summary>
        public async Task<SecretAccessActionResultModel> UpdateSecretAccess(SecretAccessUpdateArgs args)
        {
            string responseContent;
            using var client = this.GetClient();
            var httpContent = new StringContent(JsonConvert.SerializeObject(args), UnicodeEncoding.UTF8, Constants.ContentType);
            var requestUri = Endpoints.GetSecretAccessEndpoint(args.SecretId);
            var response = await client.PutAsync(requestUri, httpContent);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<SecretAccessActionResultModel>(responseContent);
            }
            return new SecretAccessActionResultModel { Errors = new string[] { "Failed to update secret share(s)" } };
        }

        /// <summary>
        /// POSTs the restricted args to the summary endpoint of the given id and returns null on
        /// any non-success status.
        /// </summary>
        public async Task<SecretSummary> GetRestrictedSecretSummary(string id, SecretRestrictedArgs args)
        {
            string responseContent;
            using var client = this.GetClient();
            var endpoint = Endpoints.GetSecretSummaryEndpoint(id);
            var response = await client.PostAsync(endpoint, new StringContent(JsonConvert.SerializeObject(args), UnicodeEncoding.UTF8, Constants.ContentType));
            responseContent = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                var settings = JsonConvert.DeserializeObject<SecretSummary>(responseContent);
                return settings;
            }
            return null;
        }

        /// <summary>
        /// POSTs an empty body to the checkout endpoint. The try covers only deserialization, so a
        /// failure while sending still propagates to the caller.
        /// </summary>
        public async Task<SecretResponseCodeModel> GetSecretResponseCode(string secretId)
        {
            string responseContent;
            using var client = GetClient();
            var requestUri = Endpoints.GetCheckoutSecretEndpoint(secretId);
            var response = await client.PostAsync(requestUri, new StringContent(""));
            responseContent = await response.Content.ReadAsStringAsync();

            try
            {
                if (response.IsSuccessStatusCode)
                    return JsonConvert.DeserializeObject<SecretResponseCodeModel>(responseContent);
            }
            catch (Exception ex)
            {
                // A body that fails to deserialize is reported through Error with the exception
                // message instead of being thrown.
                return new SecretResponseCodeModel { Error = ex.Message };
            }

            // Non-success statuses end here with the status line's reason phrase as the error.
            return new SecretResponseCodeModel { Error = response.ReasonPhrase};
        }

        /// <summary>
        /// Sends OPTIONS and returns the content's Allow header, meaning the HTTP methods the
        /// endpoint permits, not names taken from the body. The body is read but never used.
        /// </summary>
        public async Task<IEnumerable<string>> ListSecretNames()
        {
            using var client = GetClient();
            var requestUri = Endpoints.GetHttpMethodsEndpoint();
            var response = await client.OptionsAsync(requestUri);
            var responseContent = await response.Content.ReadAsStringAsync();

            try
            {
                if (response.IsSuccessStatusCode)
                {
                    var availableOptions = response.Content.Headers.Allow;
                    return availableOptions;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try is rethrown as an ArgumentException that keeps only the
                // message and loses the original type and stack.
                throw new ArgumentException(ex.Message);
            }

            throw new ArgumentException(response.ReasonPhrase);
        }

        /// <summary>
        /// Null on any non-success status; otherwise the deserialized detail state for the id.
        /// </summary>
        public async Task<SecretDetailStateViewModel> GetSecretDetailState(string id)
        {
            string responseContent;
            using var client = this.GetClient();
            var requestUri = Endpoints.GetSecretDetailStateEndpoint(id);
            var response = await client.GetAsync(requestUri);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var settings = JsonConvert.DeserializeObject<SecretDetailStateViewModel>(responseContent);
                return settings;
            }
            return null;
        }

        /// <summary>
        /// Probes the settings endpoint at a caller-supplied base URL with the isOnline flag passed
        /// to GetClient. A readable result goes to CompareSecretServerVersions; every other path
        /// ends in (false, fixed timeout message) whatever the actual cause.
        /// </summary>
        public async Task<Tuple<bool, IEnumerable<string>>> CheckSecretState(string customUrl, bool isOnline)
        {
            string responseContent;
            using var client = this.GetClient(customUrl, isOnline);
            var requestUri = Endpoints.GetConnectionManagerSettingsEndpoint();
            var response = await client.GetAsync(requestUri);

            // On 401 the body is not read; the WindowsAuth constant goes into the same parse below
            // in its place.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                responseContent = ConnectionManagerSettingsResponse.WindowsAuth;
            }
            else
            {
                responseContent = await response.Content.ReadAsStringAsync();
            }

            try
            {
                var settings = JsonConvert.DeserializeObject<ConnectionManagerSettingsResponse>(responseContent);
                // An empty ErrorCode counts as success, and the reported server version is then
                // compared. A non-empty ErrorCode falls through to the fixed failure tuple.
                if (string.IsNullOrWhiteSpace(settings.ErrorCode))
                {
                    return CompareSecretServerVersions(settings.Information.Version);
                }
            }
            catch (JsonException jsonException)
            {
                // For a non-JSON body, a case-insensitive match on "windowsauthenticationhandler"
                // treats the server as using Windows authentication and passes the WindowsAuth
                // constant to the comparison instead of a version.
                if (!string.IsNullOrWhiteSpace(responseContent) && responseContent.ToLower().Contains("windowsauthenticationhandler"))
                {
                    return CompareSecretServerVersions(ConnectionManagerSettingsResponse.WindowsAuth);
                }
            }

            return new Tuple<bool, IEnumerable<string>>(false, new List<string> { "API service did not respond before 10 seconds" });
        }

        /// <summary>
        /// Returns quietly on success and hands 403 to HandleResponseErrorsAsync. Any other status
        /// always ends in a SecretServerApiException.
        /// </summary>
        private async Task HandleResponseAsync(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }
            else if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                // A refused token: the auth error the retrying connection signs in again on.
                await HandleResponseErrorsAsync(response).ConfigureAwait(false);
            }
            else
            {
                string originalContent = await response.Content.ReadAsStringAsync();
                try
                {
                    var welcomeResponse = JsonConvert.DeserializeObject<WelcomeResponse>(originalContent);
                    // This throw is inside the try, and SecretServerApiException is not a
                    // JsonException, so it reaches the general catch, which rethrows it unchanged.
                    throw new SecretServerApiException(response.RequestMessage.ToString(), response.StatusCode, welcomeResponse.Message, welcomeResponse.Code.ToString());
                }
                catch (JsonException jsonException)
                {
                    // A body that is not JSON becomes the exception message as-is, without a code.
                    throw new SecretServerApiException(response.RequestMessage.ToString(), response.StatusCode, originalContent);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike HandleResponseAsync it has no 403 branch and reads the body as ErrorDetail. It
        /// throws for every non-success status.
        /// </summary>
        private async Task ThrowOnErrorResponseAsync(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            string originalContent = await response.Content.ReadAsStringAsync();
            ErrorDetail errorDetail;
            try
            {
                errorDetail = JsonConvert.DeserializeObject<ErrorDetail>(originalContent);
            }
            catch (JsonException)
            {
                throw new SecretServerApiException(response.RequestMessage.ToString(), response.StatusCode, originalContent);
            }

            // The null-conditional covers an empty body, for which deserialization yields null,
            // giving an exception whose message and code are null.
            throw new SecretServerApiException(response.RequestMessage.ToString(), response.StatusCode, errorDetail?.message, errorDetail?.Code);
        }

        /// <summary>
        /// Same endpoint as CheckSecretState but through the default client; returns the raw
        /// settings or null on failure.
        /// </summary>
        public async Task<ConnectionManagerSettingsResponse> GetConnectionManagerSettings()
        {
            string responseContent;
            using var client = this.GetClient();
            var requestUri = Endpoints.GetConnectionManagerSettingsEndpoint();
            var response = await client.GetAsync(requestUri);
            responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<ConnectionManagerSettingsResponse>(responseContent);
            }
            return null;
        }

        /// <summary>
        /// Logs the full exception and returns, rather than throws, a translated one, so the caller
        /// must throw the result.
        /// </summary>
        private Exception MapToServiceException(Exception ex)
        {
            Exception result = null;
            this.log.Error(ex.ToString());
            if (ex is HttpRequestException httpEx)
            {
                // DetectSSLException supplies the message through its out parameter when it
                // recognizes an SSL failure; other request failures wrap the original exception.
                if (Utills.DetectSSLException(httpEx, out string errorMessage))
                {
                    result = new RequestNetworkSslException(errorMessage);
                }

                else
                {
                    result = new RequestNetworkErrorException(ex);
                }
            }
            else if (ex is OperationCanceledException )
            {
                // OperationCanceledException also covers TaskCanceledException, which HttpClient
                // raises when a request times out.
                result = new RequestNetworkTimeoutException();
            }
            else if (ex is JsonReaderException jsonReaderException)
            {
                // The original parse exception is dropped here; only the fixed message remains.
                result = new Exception("Invalid response content");
            }
            else
            {
                result = ex;
            }

            return result;
        }

        /// <summary>
        /// Shape of the JSON error body. Newtonsoft.Json matches property names case-insensitively
        /// by default, so the lowercase message property still binds.
        /// </summary>
        internal class ErrorDetail
        {
            public string Code { get; set; }

            public string message { get; set; }
        }
    }
}
