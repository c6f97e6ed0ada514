/*
 * Reads and writes per-user settings through the shared HttpClient, with jsonConverter handling
 * JSON in both directions. GetFavoriteSecretsAsync builds on GetUserSettingAsync: it fetches one
 * fixed setting whose value is itself a JSON array of ids. It also routes any exception through
 * MapToServiceException. The get and set methods pass non-success responses to HandleResponseAsync
 * before reading the body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        /// <summary>
        /// Gets the user settings from server.
        /// </summary>
        /// <returns>The user settings.</returns>
        public async Task<UserSetting> GetUserSettingAsync(string path)
        {
            // The path is concatenated unescaped onto the fixed prefix, so callers must pass it
            // exactly as the URL suffix.
            var response = await HttpClient.GetAsync(StringTable.ReadPackedString(5155) + path).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // If HandleResponseAsync returns without throwing, the body below is still read
                // and deserialized.
                await HandleResponseAsync(response).ConfigureAwait(false);
            }
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return jsonConverter.DeserializeObject<UserSetting>(content);
        }

        /// <summary>
        /// Gets the favorite secret ids.
        /// </summary>
        /// <returns>The favorite secret ids.</returns>
        public async Task<IEnumerable<string>> GetFavoriteSecretsAsync()
        {
            try
            {
                var setting = await GetUserSettingAsync(StringTable.ReadPackedString(5111)).ConfigureAwait(false);
                // The setting's value is a nested JSON string array, so "[\"12\",\"40\"]" yields
                // two ids; a null or empty value returns an empty list without deserializing.
                return !string.IsNullOrEmpty(setting.SettingValue) ? jsonConverter.DeserializeObject<string[]>(setting.SettingValue) : new List<string>();
            }
            catch (Exception exception)
            {
                // Exceptions from the request, status handling or either deserialization all leave
                // as whatever MapToServiceException returns.
                throw MapToServiceException(exception);
            }
        }

        /// <summary>
        /// Sets the user setting.
        /// </summary>
        /// <returns>The user setting.</returns>
        public async Task<UserSetting> SetUserSettingAsync(SetUserSetting setting)
        {
            // The whole SetUserSetting object becomes the UTF-8 JSON request body.
            var requestContent = new StringContent(jsonConverter.SerializeObject(setting), Encoding.UTF8, "application/json");
            var response = await HttpClient.PostAsync(StringTable.ReadPackedString(5240), requestContent).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                await HandleResponseAsync(response).ConfigureAwait(false);
            }
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return jsonConverter.DeserializeObject<UserSetting>(content);
        }

    }
}
