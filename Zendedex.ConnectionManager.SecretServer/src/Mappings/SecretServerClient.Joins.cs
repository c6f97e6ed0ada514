using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Constants;

namespace Mappings
{
    /// <summary>
    /// Members the other pieces of the client use and none of them defines.
    /// </summary>
    internal partial class SecretServerClient
    {
        private const string ApiBasePath = ApiV1Path;
        private const string GetSecretsUrl = ApiV1Path + "/secrets";

        /// <summary>
        /// A client of its own for one call (the callers dispose it): the base address, timeout and
        /// sign-in of HttpClient, or the given URL without sign-in when the call probes another server
        /// (isOnline false).
        /// </summary>
        private HttpClient GetClient(string customUrl = null, bool isOnline = true)
        {
            var client = new HttpClient
            {
                BaseAddress = string.IsNullOrEmpty(customUrl) ? HttpClient.BaseAddress : new Uri(customUrl.EndsWith("/") ? customUrl : customUrl + "/"),
                Timeout = HttpClient?.Timeout ?? TimeSpan.FromSeconds(30)
            };
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(Constants.ContentType));
            if (isOnline && string.IsNullOrEmpty(customUrl) && HttpClient.DefaultRequestHeaders.Authorization != null)
            {
                client.DefaultRequestHeaders.Authorization = HttpClient.DefaultRequestHeaders.Authorization;
            }
            return client;
        }

        private static string ToIdText(int id) => id.ToString(CultureInfo.InvariantCulture);

        private static string ToDisplayIdText(int id) => id.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// True when the server's version is at least the minimum this program needs; an unknown
        /// version (a server behind Windows authentication) is let through, as the version check at
        /// connect does with a missing version.
        /// </summary>
        private static Tuple<bool, IEnumerable<string>> CompareSecretServerVersions(string version)
        {
            if (!Version.TryParse(version, out var serverVersion) || serverVersion >= SecretServerVersion.MinimumRequiredVersion)
            {
                return new Tuple<bool, IEnumerable<string>>(true, new List<string>());
            }

            return new Tuple<bool, IEnumerable<string>>(false, new List<string> { $"Secret Server {serverVersion} is older than {SecretServerVersion.MinimumRequiredVersion}" });
        }
    }

    /// <summary>
    /// The OPTIONS request the client uses to read which methods an endpoint allows.
    /// </summary>
    internal static class HttpClientOptionsExtensions
    {
        public static Task<HttpResponseMessage> OptionsAsync(this HttpClient client, string requestUri)
        {
            return client.SendAsync(new HttpRequestMessage(HttpMethod.Options, requestUri));
        }
    }
}
