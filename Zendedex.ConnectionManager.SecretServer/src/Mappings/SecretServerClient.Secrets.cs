/*
 * Wraps three secret-related REST calls of the client: a full listing that pages through all
 * results, a favorite toggle posted for one secret, and a single filtered, sorted page returned
 * with its total. Each method builds its request path from StringTable entries, sends it through
 * the shared HttpClient and hands a non-success response to HandleResponseAsync. It then
 * deserializes the body with the shared jsonConverter. Any exception raised along the way is
 * caught and rethrown as the value returned by MapToServiceException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using Exception = System.Exception;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        /// <summary>
        /// Gets all secrets, requesting them page by page until no further page is available
        /// </summary>
        public async Task<IEnumerable<SecretSummary>> GetSecretsAsync()
        {
            var secrets = new List<SecretSummary>();

            // Offset of the next page; it grows by DefaultPageSize after each pass, giving 0, then
            // DefaultPageSize, then twice that.
            int skip = 0;

            try
            {
                PagingOfSecretSummary nextPage;
                // The body runs at least once, and the loop repeats only while the page's HasNext
                // equals true.
                do
                {
                    // The URL is rebuilt on every pass so that it carries the current skip value.
                    var url = string.Format(StringTable.ReadPackedString(3292), StringTable.ReadPackedString(3002), skip, DefaultPageSize);

                    var result = await HttpClient.GetAsync(url).ConfigureAwait(false);
                    // When HandleResponseAsync returns instead of throwing, the body is still read
                    // and deserialized below.
                    if (!result.IsSuccessStatusCode)
                        await HandleResponseAsync(result).ConfigureAwait(false);

                    var content = await result.Content.ReadAsStringAsync().ConfigureAwait(false);

                    nextPage = jsonConverter.DeserializeObject<PagingOfSecretSummary>(content);

                    // Records are appended in page order, so the final list follows the server's
                    // paging order.
                    secrets.AddRange(nextPage.Records);

                    skip += DefaultPageSize;
                } while (nextPage.HasNext == true);
            }
            catch (Exception ex)
            {
                // Pages already collected are discarded; the caller receives only the mapped
                // exception.
                throw MapToServiceException(ex);
            }

            return secrets;
        }

        /// <summary>
        /// Sets (or unsets) a secret in SS as favorite or not
        /// </summary>
        /// <param name="secretId">The secret to "favoritize"</param>
        /// <param name="isFavorite">True to set as favorite, false to unset as favorite</param>
        public async Task<Tuple<bool>> SetSecretFavoritedAsync(string secretId, bool isFavorite)
        {
            try
            {
                var data = new FavoriteSecretArgs{IsFavorite = isFavorite};

                var httpContent = new StringContent(
                    jsonConverter.SerializeObject(data),
                    Encoding.UTF8,
                    StringTable.ReadPackedString(153)
                );

                // secretId is placed between two StringTable parts exactly as given.
                var result = await HttpClient.PostAsync(StringTable.ReadPackedString(3500) + secretId + StringTable.ReadPackedString(3531), httpContent).ConfigureAwait(false);
                if (!result.IsSuccessStatusCode)
                    await HandleResponseAsync(result).ConfigureAwait(false);

                var content = await result.Content.ReadAsStringAsync().ConfigureAwait(false);

                // The response body is parsed as a JSON boolean and wrapped in a one-item tuple.
                return new Tuple<bool>(jsonConverter.DeserializeObject<bool>(content));
            }
            catch (Exception ex)
            {
                throw MapToServiceException(ex);
            }
        }

        /// <summary>
        /// Gets a single page of secrets for the given request, together with the total number of matching secrets
        /// </summary>
        public async Task<Tuple<List<SecretSummary>, int>> GetSecretsPageAsync(GetEntitiesRequest request, int pageNumber, int pageSize)
        {
            var secrets = new List<SecretSummary>();
            var total = 0;

            try
            {
                // With no folder set, folderId is null, and string.Format renders it as empty
                // text.
                var folderId = request.Folder?.Id;

                // Any direction other than Ascending selects the second entry.
                var sortOrder = request.SortDirection == System.ComponentModel.ListSortDirection.Ascending
                    ? StringTable.ReadPackedString(3559)
                    : StringTable.ReadPackedString(3550);

                // EscapeDataString keeps spaces and reserved characters in the filter text from
                // breaking the query string; null, empty or whitespace text adds no filter.
                var filter = string.IsNullOrWhiteSpace(request.FilterText)
                    ? ""
                    : StringTable.ReadPackedString(3566) + Uri.EscapeDataString(request.FilterText);

                // The as cast gives null for other connection types, so the template part is
                // appended only for a SecretServerEntityConnectionType with a non-empty
                // TemplateId.
                var templateConnection = request.ConnectionType as SecretServerEntityConnectionType;
                if (templateConnection != null && !string.IsNullOrEmpty(templateConnection.TemplateId))
                {
                    filter = filter + StringTable.ReadPackedString(3605) + templateConnection.TemplateId;
                }

                // IncludeSubfolders is formatted through bool.ToString as True or False.
                var url = string.Format(StringTable.ReadPackedString(3656),
                    StringTable.ReadPackedString(3002), folderId, filter, request.SortColumn, sortOrder,
                    pageNumber, pageSize, request.IncludeSubfolders);

                var result = await HttpClient.GetAsync(url).ConfigureAwait(false);
                if (!result.IsSuccessStatusCode)
                    await HandleResponseAsync(result).ConfigureAwait(false);

                var content = await result.Content.ReadAsStringAsync().ConfigureAwait(false);

                var page = jsonConverter.DeserializeObject<PagingOfSecretSummary>(content);

                // A missing Total becomes 0 rather than failing.
                total = page.Total.GetValueOrDefault();

                secrets.AddRange(page.Records);
            }
            catch (Exception ex)
            {
                throw MapToServiceException(ex);
            }

            // This is reached only on success, because the catch block always throws.
            return new Tuple<List<SecretSummary>, int>(secrets, total);
        }
    }
}
