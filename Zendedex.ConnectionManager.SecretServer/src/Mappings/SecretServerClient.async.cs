/*
 * Fetches a folder, the secret templates and the secrets from a Secret Server REST API over the
 * shared HttpClient, turning JSON bodies into model objects through jsonConverter. Each method
 * sends a GET, passes a non-success response to HandleResponseAsync and then still reads and
 * deserializes the body. Any exception inside the try block is replaced by whatever
 * MapToServiceException returns. GetAllSecrets pages through the results and gathers every page
 * into one list.
 */
using MvvmCross.Base;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    internal partial class SecretServerClient : ISecretServerRestApi
    {        
        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "Reviewed.")]
        public async Task<FolderSummary> GetFolderById(string FolderId)
        {
            // This check sits outside the try, so the ArgumentException reaches the caller without
            // going through MapToServiceException.
            if (string.IsNullOrEmpty(FolderId))
                throw new ArgumentException("Must specify the folderId");

            try
            {
                // The id is appended to the path as given, with no URL encoding.
                var response = await HttpClient.GetAsync("/api/v1/folders/" + FolderId).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // If HandleResponseAsync returns normally, execution falls through to reading
                    // and deserializing the error body.
                    await HandleResponseAsync(response).ConfigureAwait(false);
                }

                var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                return jsonConverter.DeserializeObject<FolderSummary>(responseBody);
            }
            catch (Exception exception)
            {
                // Exceptions from the request, the read and deserialization all pass through this
                // mapping.
                throw MapToServiceException(exception);
            }
        }       

        public async Task<IEnumerable<SecretTempleteRecord>> GetAllViewableSecretTemplates()
        {

            var templates = new List<SecretTempleteRecord>();
            try
            {                
                #region MyRegion
                SecretTempleteRecord[] templateArray = null;
                var response = await HttpClient.GetAsync($"/api/v1/secret-templates").ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await HandleResponseAsync(response).ConfigureAwait(false);
                }

                var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                templateArray = jsonConverter.DeserializeObject<SecretTempleteRecord[]>(responseBody);
                // If the body deserializes to null, AddRange throws, and that exception is mapped
                // in the catch below.
                templates.AddRange(templateArray);
                templateArray = null;
                response = null;
                responseBody = null;
                #endregion

            }
            catch (Exception exception)
            {
                throw MapToServiceException(exception);
            }

            return templates;
        }

        public async Task<IEnumerable<SecretSummary>> GetAllSecrets()
        {
            const string ExpandString = "items,items.permissions,items.permissions.user,items.permissions.group";
            var records = new List<SecretSummary>();
            try
            {
                
                PagingOfSecretSummary page = null;
                int fetchedCount = 0;
                string responseBody;
                // The loop runs at least once and stops when HasNext is false or null.
                do
                {
                    // Argument {2} fills take and {1} fills skip; with a page size of 25, the
                    // third pass requests take=25&skip=50. The expand list asks for each item's
                    // permissions and their user and group.
                    var requestUrl = string.Format("{0}?take={2}&skip={1}&expand=" + ExpandString, GetSecretsUrl, fetchedCount, DefaultPageSize);
                    var response = await HttpClient.GetAsync(requestUrl).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        await HandleResponseAsync(response).ConfigureAwait(false);
                    }

                    responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    page = jsonConverter.DeserializeObject<PagingOfSecretSummary>(responseBody);
                    records.AddRange(page.Records);
                    // The offset grows by the full page size even when a page returns fewer
                    // records.
                    fetchedCount += DefaultPageSize;
                    requestUrl = null;
                    response = null;
                    responseBody = null;
                } while (page.HasNext == true);
                page = null;
            }
            catch (Exception exception)
            {
                throw MapToServiceException(exception);
            }

            // Records keep the server's page order, concatenated.
            return records;
        }        
    }
}
