/*
 * Both methods read a paged Secret Server REST endpoint to its end and return every record as one
 * list. Each builds a URL from ApiBasePath with take set to DefaultPageSize and skip set to a
 * running offset, then sends a GET through HttpClient. It hands any non-success response to
 * HandleResponseAsync, deserializes the body with jsonConverter and appends the page's Records. It
 * asks for the next page while HasNext is true, and any exception inside the loop goes through
 * MapToServiceException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Base;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using LauncherDetailsV2 = Zendedex.ConnectionManager.SecretServer.Models.SecretServer.LauncherDetailsV2;

namespace Mappings
{
    /// <summary>
    /// A secret server API wrapper above HttpClient
    /// </summary>
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        /// <summary>
        /// Get a list of all secret items
        /// </summary>
        /// <param name="searchText">A string used to filter the results that are returned.</param>
        /// <param name="folderId">The id of the folder to search within.</param>
        /// <returns>The returned list</returns>
        public async Task<List<CategorizedListSummary>> GetCategorizedSecretList(string searchText, string folderId)
        {
            // These checks sit outside the try block, so their ArgumentException reaches the
            // caller as is and is not passed to MapToServiceException.
            if (string.IsNullOrEmpty(searchText))
                throw new ArgumentException("Missing secret id");

            if (string.IsNullOrEmpty(folderId))
                throw new ArgumentException("Missing folderId");

            var summaryList = new List<CategorizedListSummary>();
            PagingOfCategorizedListSummary pagedResults = null;
            var index = 0;

            try
            {
                do
                {
                    // Only searchText is URI-escaped; folderId goes into the query as given.
                    string secretListUri = string.Format(
                        "{0}/Secrets/SimpleSearch?freeText={1}&folderId={2}&take={3}&skip={4}", ApiBasePath, Uri.EscapeDataString(searchText),
                        folderId, DefaultPageSize, index);

                    HttpResponseMessage response = await HttpClient.GetAsync(secretListUri).ConfigureAwait(false);
                    // A failed status goes to HandleResponseAsync before the body is read.
                    if (!response.IsSuccessStatusCode)
                        await HandleResponseAsync(response).ConfigureAwait(false);
                    var stringContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    pagedResults =
                        jsonConverter.DeserializeObject<PagingOfCategorizedListSummary>(stringContent);
                    // A page whose Records is null adds nothing, but paging still follows that
                    // page's HasNext.
                    if (pagedResults.Records != null)
                        summaryList.AddRange(pagedResults.Records);
                    // The offset grows by the page size, so with a size of 50 the skip values run
                    // 0, 50, 100 until a page's HasNext is not true.
                    index += DefaultPageSize;
                } while (pagedResults.HasNext == true);
            }
            catch (Exception e)
            {
                // A failure on any page, including deserialization, discards the pages already
                // gathered; the caller gets only the mapped exception.
                throw MapToServiceException(e);
            }

            // Pages are appended in the order fetched.
            return summaryList;
        }

        /// <summary>
        /// Get an entire list of all launch items (not categorized)
        /// </summary>
        /// <param name="userId">The users SS userid</param>
        public async Task<List<LauncherDetailsV2>> GetLauncherDetailsList(string userId)
        {
            var resultList = new List<LauncherDetailsV2>();
            PagingOfLauncherDetailsV2 pagedResult = null;
            var index = 0;

            try
            {
                do
                {
                    // Same paging loop as above, for the launcher list; userId is inserted into
                    // the query unescaped.
                    HttpResponseMessage response =
                        await HttpClient.GetAsync(string.Format(
                                "{0}/Launcher/SecretsV2?userId={1}&take={2}&skip={3}", ApiBasePath, userId, DefaultPageSize,
                                index))
                            .ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        await HandleResponseAsync(response).ConfigureAwait(false);
                    var stringContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    pagedResult = jsonConverter.DeserializeObject<PagingOfLauncherDetailsV2>(stringContent);
                    if (pagedResult.Records != null)
                        resultList.AddRange(pagedResult.Records);
                    index += DefaultPageSize;
                } while (pagedResult.HasNext == true);
            }
            catch (Exception e)
            {
                throw MapToServiceException(e);
            }

            return resultList;
        }
    }
}
