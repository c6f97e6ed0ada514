/*
 * Wraps the server's token, current-user and version REST calls, and all four methods share one
 * shape: send through HttpClient, pass a failed reply to an error helper, read the body as a
 * string, deserialize it with jsonConverter, and rethrow any exception through
 * MapToServiceException. GetTokensAsync and RefreshTokenAsync POST form-encoded grants to the same
 * token URL. The two GET methods differ only in URL, result type and which error helper they call.
 * If an error helper returns instead of throwing, the method goes on to parse the error body as if
 * the call had succeeded.
 */
using MvvmCross.Base;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        public async Task<TokenResponse> GetTokensAsync(string username, string password)
        {
            try
            {
                // FormUrlEncodedContent sends these pairs as an application/x-www-form-urlencoded
                // body, and grant_type "password" marks a username and password login.
                var request = new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("username",username),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("grant_type","password") });
                var response = await HttpClient.PostAsync(UrlConstants.TokenRelativeUrl, request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // Token failures use their own handler, separate from the helpers used by the
                    // GET calls below.
                    await HandleTokenResponseErrorsAsync(response).ConfigureAwait(false);
                }
                var readContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var model = jsonConverter.DeserializeObject<TokenResponse>(readContent);
                // This only drops the local reference to the raw text; the string stays in memory
                // until it is collected, and the returned model keeps the parsed values.
                readContent = null;
                return model;
            }
            catch (Exception ex)
            {
                // Anything thrown inside the try, including by the error handler or the
                // deserializer, reaches callers only as whatever MapToServiceException returns.
                throw MapToServiceException(ex);
            }
        }

        public async Task<TokenResponse> RefreshTokenAsync(string refreshToken)
        {
            try
            {
                // The refresh grant carries only the refresh token and grant_type "refresh_token",
                // with no username or password.
                var request = new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("refresh_token", refreshToken),
                    new KeyValuePair<string, string>("grant_type","refresh_token") });
                var response = await HttpClient.PostAsync(UrlConstants.TokenRelativeUrl, request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await HandleTokenResponseErrorsAsync(response).ConfigureAwait(false);
                }
                var readContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var model = jsonConverter.DeserializeObject<TokenResponse>(readContent);
                readContent = null;
                return model;
            }
            catch (Exception ex)
            {
                throw MapToServiceException(ex);
            }
        }

        public async Task<CurrentUserModel> CurrentUserAsync()
        {
            try
            {
                // A relative URL like this resolves against HttpClient.BaseAddress.
                var res = await HttpClient.GetAsync(UrlConstants.CurrentUserRelativeUrl).ConfigureAwait(false);
                if (!res.IsSuccessStatusCode)
                {
                    // Failed replies here go to HandleResponseAsync rather than
                    // ThrowOnErrorResponseAsync, unlike VersionAsync.
                    await HandleResponseAsync(res).ConfigureAwait(false);
                }
                var clientResult = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                var model = jsonConverter.DeserializeObject<CurrentUserModel>(clientResult);
                clientResult = null;
                return model;
            }
            catch (Exception ex)
            {
                throw MapToServiceException(ex);
            }
        }

        public async Task<VersionResponse> VersionAsync()
        {
            try
            {
                var res = await HttpClient.GetAsync(UrlConstants.VersionRelativeUrl).ConfigureAwait(false);
                if (!res.IsSuccessStatusCode)
                {
                    // Any exception raised here is caught below and rewrapped like every other
                    // failure.
                    await ThrowOnErrorResponseAsync(res).ConfigureAwait(false);
                }
                var clientResult = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                var model = jsonConverter.DeserializeObject<VersionResponse>(clientResult);
                clientResult = null;
                return model;
            }
            catch (Exception ex)
            {
                throw MapToServiceException(ex);
            }
        }
    }
}
