/*
 * Reads folder and secret summaries from the Secret Server REST interface over the shared
 * HttpClient and turns the JSON pages into summary lists. Both methods build a route from
 * string-table formats, send a GET request, pass non-success responses to HandleResponseAsync,
 * deserialize the body with jsonConverter and rethrow any exception as the one built by
 * MapToServiceException. Folders come from a single page chosen by the caller's offset and page
 * size. Secrets are gathered page by page until the server reports no next page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Base;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    /// <summary>
    /// Client for the Secret Server REST interface
    /// </summary>
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        #region Private Methods

        /// <summary>
        /// Get folders
        /// </summary>
        /// <param name="parentFolderId">Optional parent folder the result is narrowed to</param>
        /// <param name="request">It contains the paging information</param>
        /// <returns></returns>
        private async Task<IEnumerable<FolderSummary>> GetFoldersAsync(string parentFolderId, GetEntitiesRequest request)
        {
            var allResults = new List<FolderSummary>();
            string folderRoute = null;

            try
            {
                int offSet = 0;
                PagingOfFolderSummary pageOfResults = null;

                if (parentFolderId != null)
                {
                    // The route takes its offset and page size from the caller's request, not from
                    // the local offSet, so exactly one page is requested.
                    folderRoute = string.Format(StringTable.ReadPackedString(2891), StringTable.ReadPackedString(3002), parentFolderId, request.Offset, request.PageSize);
                }
                else
                {
                    folderRoute = string.Format(StringTable.ReadPackedString(3015), StringTable.ReadPackedString(3002), request.Offset, request.PageSize);
                }

                HttpResponseMessage responseMessage = await HttpClient.GetAsync(folderRoute).ConfigureAwait(false);
                if (!responseMessage.IsSuccessStatusCode)
                {
                    await HandleResponseAsync(responseMessage).ConfigureAwait(false);
                }

                string responseMessageBody = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

                pageOfResults = jsonConverter.DeserializeObject<PagingOfFolderSummary>(responseMessageBody);
                allResults.AddRange(pageOfResults.Records);

                offSet += DefaultPageSize;
                pageOfResults = null;
                folderRoute = null;
                responseMessage = null;
                responseMessageBody = null;
            }
            catch (Exception ex)
            {
                // Any failure, whether from the request, the status handling or deserialization,
                // leaves as the exception built by MapToServiceException.
                throw MapToServiceException(ex);
            }

            // The client narrows the result again: a folder is kept only if its ParentFolderId, as
            // a string, exactly equals parentFolderId, so an id in a different text form keeps
            // nothing. Without a parent id, every record is returned.
            return parentFolderId != null ? allResults.Where(x => x.ParentFolderId.ToString() == parentFolderId) : allResults;
        }


        /// <summary>
        /// Get secrets from the server
        /// </summary>
        /// <param name="parentFolderId">The folder the secrets are read from</param>
        /// <returns></returns>
        private async Task<IEnumerable<SecretSummary>> GetSecretsAsync(string parentFolderId)
        {
            var allResults = new List<SecretSummary>();
            try
            {
                int offSet = 0;
                PagingOfSecretSummary pageOfResults = null;

                // The loop always runs at least once and repeats only while HasNext is true, so a
                // false or null HasNext ends it.
                do
                {
                    // Each pass asks for the page at offSet with DefaultPageSize records. With a
                    // page size of 50, the offsets run 0, 50, 100 and so on.
                    string secretRoute = string.Format(StringTable.ReadPackedString(3074), StringTable.ReadPackedString(3002), parentFolderId, offSet, DefaultPageSize);
                    HttpResponseMessage responseMessage = await HttpClient.GetAsync(secretRoute).ConfigureAwait(false);
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        await HandleResponseAsync(responseMessage).ConfigureAwait(false);
                    }
                    string responseMessageBody = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

                    pageOfResults = jsonConverter.DeserializeObject<PagingOfSecretSummary>(responseMessageBody);
                    allResults.AddRange(pageOfResults.Records);

                    // Advancing by the same DefaultPageSize used in the route keeps consecutive
                    // pages from overlapping or skipping records.
                    offSet += DefaultPageSize;
                    secretRoute = null;
                    responseMessage = null;
                    responseMessageBody = null;
                } while (pageOfResults.HasNext == true);

                pageOfResults = null;

                return allResults;
            }
            catch (Exception ex)
            {
                throw MapToServiceException(ex);
            }
        }

        #endregion
    }
}
