/*
 * Fetches license, version and folder data from the Secret Server REST API through the shared
 * HttpClient. Each call sends a GET, passes a non-success response to HandleResponseAsync, reads
 * the body as text and deserializes it with jsonConverter. Any exception along the way is rethrown
 * through MapToServiceException. Folder listing repeats this once per page and merges the pages
 * into one list.
 */
namespace Mappings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

    partial class SecretServerClient : ISecretServerRestApi
    {
        public async Task<LicenseResponse> GetLicenseAsync()
        {
            // This is returned as null only if deserialization yields null, because every failure
            // leaves through the catch.
            LicenseResponse result = null;
            string responseBody;
            try
            {
                var response = await HttpClient.GetAsync(StringTable.ReadPackedString(2804)).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    await HandleResponseAsync(response).ConfigureAwait(false);

                responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                result = jsonConverter.DeserializeObject<LicenseResponse>(responseBody);
            }
            catch (Exception ex) { throw MapToServiceException(ex); }

            return result;
        }

        public async Task<VersionResponse> GetVersionAsync()
        {
            VersionResponse result = null;
            string responseBody;
            try
            {
                var response = await HttpClient.GetAsync(StringTable.ReadPackedString(2775)).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    await HandleResponseAsync(response).ConfigureAwait(false);

                responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                result = jsonConverter.DeserializeObject<VersionResponse>(responseBody);
            }
            catch (Exception ex) { throw MapToServiceException(ex); }

            return result;
        }

        public async Task<IEnumerable<FolderSummary>> GetFoldersAsync(string parentFolderId)
        {
            var folders = new List<FolderSummary>();
            PagingOfFolderSummary page = null;
            // The offset advances by DefaultPageSize after each page, so a page size of 50 would
            // request offsets 0, 50, 100 and so on.
            int offset = 0;
            try
            {
                do
                {
                    // A null parent selects the format without a parent id. Otherwise the id is
                    // placed between the shared path segment and the paging values.
                    var requestUrl = parentFolderId == null
                        ? string.Format(StringTable.ReadPackedString(3015),
                            StringTable.ReadPackedString(3002), offset, DefaultPageSize)
                        : string.Format(StringTable.ReadPackedString(2891),
                            StringTable.ReadPackedString(3002), parentFolderId, offset, DefaultPageSize);
                    var response = await HttpClient.GetAsync(requestUrl).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        await HandleResponseAsync(response).ConfigureAwait(false);

                    var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    page = jsonConverter.DeserializeObject<PagingOfFolderSummary>(responseBody);
                    // Records from every page are appended in order, so the list grows across
                    // iterations.
                    folders.AddRange(page.Records);
                    offset += DefaultPageSize;
                } while (page.HasNext == true);
            }
            catch (Exception ex) { throw MapToServiceException(ex); }

            // When a parent is given, the results are filtered again by comparing each
            // ParentFolderId's string form to the given text. The filtered result is a lazy query
            // over the collected list.
            return parentFolderId == null
                ? folders
                : folders.Where(folder => folder.ParentFolderId.ToString() == parentFolderId);
        }
    }
}
