/*
 * Wraps a secret server's REST API behind ISecretServerRestApi, using an HttpClient that is
 * assigned from outside and whose BaseAddress roots every relative path built here. The two token
 * methods post form data to the OAuth2 token endpoint. The other methods GET, POST or DELETE under
 * the v1 or v2 API and turn the JSON body into models, through either the injected
 * IMvxJsonConverter or JsonConvert with the static jsonSettings. The lookup methods build their
 * first query with toQueryString, and some then request further skip/take pages until they have
 * the total the server reported. Every public method logs the exception message under its own
 * label and rethrows, so callers still see the failure.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using MvvmCross.Logging;
using MvvmCross.Base;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Web;
using Newtonsoft.Json.Linq;
using Zendedex.ConnectionManager.Common.Models;
using MvvmCross.Plugin.Json;

namespace Mappings
{
    /// <summary>
    /// Client to Zendedex Secret Server REST API version 1 and 2.
    /// </summary>
    internal partial class SecretServerClient : ISecretServerRestApi
    {
        #region Private members
        /// <summary>
        /// Page size sent as take by GetFoldersByParent; SearchFolders and GetSecretSummaries use
        /// their own literal of 10,000 instead.
        /// </summary>
        private const int DefaultPageSize = 1000;
        private const string TokenPath = "oauth2/token";
        /// <summary>
        /// The API paths, like TokenPath, are relative with no leading slash. Under standard URI
        /// resolution they land below the base path only when BaseAddress ends with a slash;
        /// otherwise its last segment is replaced.
        /// </summary>
        private const string ApiV1Path = "api/v1";
        private const string ApiV2Path = "api/v2";
        /// <summary>
        /// Combined with ApiV1Path to form the internals endpoints used by SetSecretFlag,
        /// GetSecretInternal and GetSecretLaunchers.
        /// </summary>
        private const string InternalsPath = "internals";
        private const string FavoriteFoldersPath = "favoriteFolders";
        /// <summary>
        /// Deserializes most responses; GetCurrentUser, GetVersion and GetLicense call JsonConvert
        /// directly with jsonSettings instead.
        /// </summary>
        private readonly IMvxJsonConverter jsonConverter;
        private readonly IMvxLog log;
        #endregion

        #region Constructor

        /// <summary>
        /// Both dependencies come from the caller, and the logger is fetched once for this type.
        /// HttpClient is not set here and must be assigned before any request method runs.
        /// </summary>
        public SecretServerClient(
            IMvxJsonConverter jsonConverter,
            IMvxLogProvider outLog
        )
        {
            this.jsonConverter = jsonConverter;
            log = outLog.GetLogFor<SecretServerClient>();
        }

        #endregion

        /// <summary>
        /// Shared by every instance. Enums go through MvxEnumJsonConverter, dates use ISO format,
        /// and no type-name metadata is honoured. Because null JSON values are ignored, a null in a
        /// response leaves the model's default in place.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> { new MvxEnumJsonConverter() },
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            TypeNameHandling = TypeNameHandling.None,
            NullValueHandling = NullValueHandling.Ignore
        };

        #region HTTP

        /// <summary>
        /// Get sets the injected http client.
        /// </summary>
        public HttpClient HttpClient { get; set; }

        /// <summary>
        /// Perform Resource Owner Password Credentials Grant to obtain the Token
        /// </summary>
        /// <returns>TokenResponse</returns>
        public async Task<TokenResponse> RequestToken(string username, string password)
        {
            // Builds a resource owner password grant. FormUrlEncodedContent encodes the fields as
            // application/x-www-form-urlencoded, so reserved characters in the username or
            // password are escaped.
            try
            {
                var parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("username", username));
                parameters.Add(new KeyValuePair<string, string>("password", password));
                parameters.Add(new KeyValuePair<string, string>("grant_type", "password"));
                var formData = new FormUrlEncodedContent(parameters);
                // TokenPath has no leading slash, so it is resolved against
                // HttpClient.BaseAddress. A refusal (a wrong password answers 400 with the reason
                // in its error field) is raised by the token error handler.
                var response = await HttpClient.PostAsync(TokenPath, formData);
                await HandleTokenResponseErrorsAsync(response);
                string content = await response.Content.ReadAsStringAsync();
                // The body is read only after the error handler returns. It is mapped to
                // TokenResponse by the injected converter, not with jsonSettings.
                TokenResponse tokerResponse = jsonConverter.DeserializeObject<TokenResponse>(content);
                return tokerResponse;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged before the exception is rethrown to the
                // caller.
                log.Error(String.Format("getToken Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Refresh oauth2 token
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        public async Task<TokenResponse> RefreshToken(string refreshToken)
        {
            // Sends the refresh token with grant_type refresh_token to the same token endpoint; no
            // username or password is involved.
            try
            {
                var parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("refresh_token", refreshToken));
                parameters.Add(new KeyValuePair<string, string>("grant_type", "refresh_token"));
                var formData = new FormUrlEncodedContent(parameters);
                // As with RequestToken, a refused refresh is raised by the token error handler.
                var response = await HttpClient.PostAsync(TokenPath, formData);
                await HandleTokenResponseErrorsAsync(response);
                string content = await response.Content.ReadAsStringAsync();
                TokenResponse tokerResponse = jsonConverter.DeserializeObject<TokenResponse>(content);
                return tokerResponse;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("refreshToken Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get the logged in users info
        /// </summary>
        /// <returns></returns>
        public async Task<CurrentUserModel> GetCurrentUser()
        {
            try
            {
                string reqString = ApiV1Path + "/users/current";
                var response = await HttpClient.GetAsync(reqString);
                // EnsureSuccessStatusCode turns any non-2xx status into an HttpRequestException,
                // which the catch logs and rethrows; the body is not read in that case.
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                // Uses the static jsonSettings, so enum fields go through MvxEnumJsonConverter and
                // null values keep the model's defaults.
                var currentUser = JsonConvert.DeserializeObject<CurrentUserModel>(content, jsonSettings);
                return currentUser;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getCurrentUser Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get the version info of the instance
        /// </summary>
        /// <returns></returns>
        public async Task<VersionResponse> GetVersion()
        {
            log.Trace(String.Format("getVersion"));
            try
            {
                string reqString = ApiV1Path + "/version";
                var response = await HttpClient.GetAsync(reqString);
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                VersionResponse versionInfo = JsonConvert.DeserializeObject<VersionResponse>(content, jsonSettings);
                // Replaces any url from the body with the client's base address, so the result
                // records which instance answered. BaseAddress must be non-null here or this line
                // throws.
                versionInfo.url = HttpClient.BaseAddress.AbsoluteUri;
                return versionInfo;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getVersion Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get the license info of the instance
        /// </summary>
        /// <returns></returns>
        public async Task<LicenseResponse> GetLicense()
        {
            try
            {
                // Same shape as GetVersion, but the status endpoint's body is returned as is, with
                // no extra fields set.
                string reqString = ApiV1Path + "/license/status";
                var response = await HttpClient.GetAsync(reqString);
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                LicenseResponse licenseResponse = JsonConvert.DeserializeObject<LicenseResponse>(content, jsonSettings);
                return licenseResponse;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getLicense Status: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get folders
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns>IEnumerable FolderSummary</returns>
        public async Task<IEnumerable<FolderSummary>> GetFoldersByParent(string searchText)
        {
            try
            {
                // Collects every folder matching searchText across all pages. A null or empty
                // searchText omits the filter entirely.
                List<FolderSummary> folders = new List<FolderSummary>();
                // We need to loop through all the pages to get all the folders
                int takeQueryParam = DefaultPageSize;
                int skipQueryParam = 0;
                NameValueCollection vals = new NameValueCollection();
                vals.Add("take", takeQueryParam.ToString());
                vals.Add("skip", skipQueryParam.ToString());
                if (!string.IsNullOrEmpty(searchText))
                {
                    vals.Add("searchText", searchText);
                }
                // With searchText "a b" this yields ?take=1000&skip=0&searchText=a+b, because
                // HttpUtility.UrlEncode writes spaces as plus signs.
                string queryStr = toQueryString(vals);
                string reqString = ApiV1Path + "/folders/lookup" + queryStr;
                var response = await HttpClient.GetAsync(reqString);
                await HandleResponseErrorsAsync(response);
                string content = await response.Content.ReadAsStringAsync();
                // The total from this first response fixes the loop's target; totals in later
                // responses are not read.
                var mc = jsonConverter.DeserializeObject<LookupResultSummary>(content);
                log.Trace(String.Format("getFoldersBySearchText: total record from secret server: {0}", mc.total));

                folders.AddRange((mc.folders.Select(r => (FolderSummary)r.model)));
                // Pages are fetched until the running count reaches the total the first response
                // reported; each request sets skip to the number already collected. With a total
                // of 2,500 and pages of 1,000, the skips are 0, 1,000 and 2,000. If a later page
                // comes back empty while the count is still below that first total, the loop
                // stops.
                while (folders.Count() < mc.total)
                {
                    // Get the next page
                    skipQueryParam = folders.Count();
                    // Later page URLs are built by hand rather than through toQueryString, so only
                    // searchText is URL-encoded; skip and take are integers and need no encoding.
                    var reqMoreString = ApiV1Path + "/folders/lookup" + "?skip=" + skipQueryParam + "&take=" + takeQueryParam;
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        reqMoreString += "&searchText=" + HttpUtility.UrlEncode(searchText);
                    }
                    var responseMore = await HttpClient.GetAsync(reqMoreString);
                    await HandleResponseErrorsAsync(responseMore);
                    string contentMore = await responseMore.Content.ReadAsStringAsync();
                    var lookupResultSummaryMore = jsonConverter.DeserializeObject<LookupResultSummary>(contentMore);
                    if (!lookupResultSummaryMore.folders.Any())
                    {
                        break;
                    }
                    folders.AddRange((lookupResultSummaryMore.folders.Select(r => (FolderSummary)r.model)));
                    log.Debug("total folder object after more request:" + folders.Count);
                }
                return folders;                
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getFoldersBySearchText Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get folders
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="getEntityRequest"></param>
        /// <returns>IEnumerable FolderSummary</returns>
        public async Task<IEnumerable<FolderSummary>> SearchFolders(string searchText, GetEntitiesRequest getEntityRequest)
        {
            try
            {
                // Follows the same paging as GetFoldersByParent, but with pages of 10,000. A
                // parentFolderId filter is added from the request's folder, and is left out when
                // Folder is null or its Id is empty.
                List<FolderSummary> folders = new List<FolderSummary>();
                // We need to loop through all the pages to get all the folders
                int takeQueryParam = 10000;
                int skipQueryParam = 0;
                NameValueCollection vals = new NameValueCollection();
                vals.Add("take", takeQueryParam.ToString());
                vals.Add("skip", skipQueryParam.ToString());
                if (!string.IsNullOrEmpty(searchText))
                {
                    vals.Add("searchText", searchText);
                }
                if (!string.IsNullOrEmpty(getEntityRequest.Folder?.Id))
                {
                    vals.Add("parentFolderId", getEntityRequest.Folder?.Id);
                }
                string queryStr = toQueryString(vals);
                string reqString = ApiV1Path + "/folders/lookup" + queryStr;
                var response = await HttpClient.GetAsync(reqString);
                // Only a failed first request is tolerated, and it returns the empty list. A
                // failed later page throws through EnsureSuccessStatusCode and reaches the catch.
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    var lookupResultSummary = jsonConverter.DeserializeObject<LookupResultSummary>(content);
                    folders.AddRange((lookupResultSummary.folders.Select(r => (FolderSummary)r.model)));
                    // With a total of 25,000 the first call brings 10,000, then skips of 10,000
                    // and 20,000 bring the rest. An empty page ends the loop early.
                    while (folders.Count() < lookupResultSummary.total)
                    {
                        // Get the next page
                        skipQueryParam = folders.Count();
                        var reqMoreString = ApiV1Path + "/folders/lookup" + "?skip=" + skipQueryParam + "&take=" + takeQueryParam;
                        if (!string.IsNullOrEmpty(searchText))
                        {
                            reqMoreString += "&searchText=" + HttpUtility.UrlEncode(searchText);
                        }
                        var responseMore = await HttpClient.GetAsync(reqMoreString);
                        responseMore.EnsureSuccessStatusCode();
                        string contentMore = await responseMore.Content.ReadAsStringAsync();
                        var lookupResultSummaryMore = jsonConverter.DeserializeObject<LookupResultSummary>(contentMore);
                        if (!lookupResultSummaryMore.folders.Any())
                        {
                            break;
                        }
                        folders.AddRange((lookupResultSummaryMore.folders.Select(r => (FolderSummary)r.model)));
                    }
                }
                else
                {
                    // their may not be a parent folder so ignore this error
                }

                return folders;                
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getFoldersBySearchText Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get secrets
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        public async Task<IEnumerable<SecretSummary>> GetSecretSummaries(string searchText)
        {
            try
            {
                // Uses the same paging scheme as the folder lookups, but against secrets/lookup,
                // reading each response's secrets list instead of its folders.
                List<SecretSummary> folders = new List<SecretSummary>();
                // We need to loop through all the pages to get all the secrets
                int takeQueryParam = 10000;
                int skipQueryParam = 0;
                NameValueCollection vals = new NameValueCollection();
                vals.Add("take", takeQueryParam.ToString());
                vals.Add("skip", skipQueryParam.ToString());
                if (!string.IsNullOrEmpty(searchText))
                {
                    vals.Add("searchText", searchText);
                }
                string queryStr = toQueryString(vals);
                string reqString = ApiV1Path + "/secrets/lookup" + queryStr;
                var response = await HttpClient.GetAsync(reqString);
                // Unlike SearchFolders, a failed first page here throws instead of returning an
                // empty result.
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                var lookupResultSummary = jsonConverter.DeserializeObject<LookupResultSummary>(content);
                log.Debug(String.Format("getSecretsBySearchText: total record from Secret Server: {0}", lookupResultSummary.total));

                folders.AddRange((lookupResultSummary.secrets.Select(r => (SecretSummary)r.model)));
                // With a total of 15,000 the first call brings 10,000 and one more call with skip
                // 10000 brings the rest. A page with no secrets stops the loop even if the count
                // is short.
                while (folders.Count() < lookupResultSummary.total)
                {
                    // Get the next page
                    skipQueryParam = folders.Count();
                    var reqMoreString = ApiV1Path + "/secrets/lookup" + "?skip=" + skipQueryParam + "&take=" + takeQueryParam;
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        reqMoreString += "&searchText=" + HttpUtility.UrlEncode(searchText);
                    }
                    var responseMore = await HttpClient.GetAsync(reqMoreString);
                    responseMore.EnsureSuccessStatusCode();
                    string contentMore = await responseMore.Content.ReadAsStringAsync();
                    var lookupResultSummaryMore = jsonConverter.DeserializeObject<LookupResultSummary>(contentMore);
                    if (!lookupResultSummaryMore.secrets.Any())
                    {
                        break;
                    }
                    folders.AddRange((lookupResultSummaryMore.secrets.Select(r => (SecretSummary)r.model)));
                    log.Debug("total secrets after more request:" + folders.Count);
                }

                return folders;                
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getSecretsBySearchText Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// List secrets
        /// </summary>
        /// <returns>IEnumerable of SecretSummary</returns>
        public async Task<IEnumerable<SecretSummary>> ListSecretSummaries()
        {
            try
            {
                List<SecretSummary> secrets = new List<SecretSummary>();
                return secrets;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("ListSecretSummaries: Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Add a folder to the favorite list
        /// </summary>
        /// <param name="folderToAdd"></param>
        /// <param name="toAddOrRemove"></param>
        /// <returns></returns>
        public async Task<Tuple<Boolean>> SetSecretFlag(string folderToAdd, bool toAddOrRemove)
        {
            try
            {
                // true sends a POST and false a DELETE to the same favorite-folders URL.
                // folderToAdd is appended to that URL exactly as given, without URL encoding.
                if (toAddOrRemove)
                {
                    // Add it to list
                    string reqString = ApiV1Path + "/" + InternalsPath + "/" + FavoriteFoldersPath + "/" + folderToAdd;
                    // The POST carries no body; only the path identifies the folder.
                    var response = await HttpClient.PostAsync(reqString, null);
                    response.EnsureSuccessStatusCode();
                    // The tuple only ever holds true. Failure is signalled by the exception from
                    // EnsureSuccessStatusCode, logged and rethrown by the catch.
                    return Tuple.Create(true);
                }
                else
                {
                    // Remove it from the list
                    string reqString = ApiV1Path + "/" + InternalsPath + "/" + FavoriteFoldersPath + "/" + folderToAdd;
                    var response = await HttpClient.DeleteAsync(reqString);
                    response.EnsureSuccessStatusCode();
                    return Tuple.Create(true);
                }
            }
            catch (Exception ex)
            {
                log.Error(String.Format("addRemoveFavoriteFolder: Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get secrets
        /// </summary>
        /// <param name="getEntityRequest"></param>
        /// <returns>Tuple List SecretSummary and total int</returns>
        public async Task<Tuple<List<SecretSummary>, int>> GetSecretSummaryPage(GetEntitiesRequest getEntityRequest, int QueryTake, int QuerySkip)
        {
            try
            {
                // Fetches a single page: the caller supplies take and skip and pages onward
                // itself. For example, take 50 with skip 100 asks for items 101 to 150.
                List<SecretSummary> secrets = new List<SecretSummary>();
                var vals = new NameValueCollection();

                vals.Add("take", QueryTake.ToString());
                    vals.Add("skip", QuerySkip.ToString());
                if (!string.IsNullOrEmpty(getEntityRequest.FilterText))
                {
                    vals.Add("searchText", getEntityRequest.FilterText);
                }
                if (!string.IsNullOrEmpty(getEntityRequest.Folder?.Id))
                {
                    // The secrets lookup filters by folderId, whereas SearchFolders sends
                    // parentFolderId.
                    vals.Add("folderId", getEntityRequest.Folder?.Id);
                }
                string queryStr = toQueryString(vals);
                string reqString = ApiV1Path + "/secrets/lookup" + queryStr;

                string aliasVal = "undefined";

                // Error handling here goes through HandleResponseErrorsAsync rather than
                // EnsureSuccessStatusCode.
                var response = await HttpClient.GetAsync(reqString);
                await HandleResponseErrorsAsync(response);
                string content = await response.Content.ReadAsStringAsync();
                var lookupResultSummary = jsonConverter.DeserializeObject<LookupResultSummary>(content);
                log.Debug(String.Format("getSecretsBySearchText: total record from Secret Server: {0}", lookupResultSummary.total));

                secrets.AddRange((lookupResultSummary.secrets.Select(r => (SecretSummary)r.model)));

                // Every returned summary has secretAlias set to the fixed string "undefined",
                // replacing whatever the server sent.
                foreach (SecretSummary sc in secrets)
                {
                    sc.secretAlias = aliasVal;
                }
                // The second item is the server's total for the whole query, not the count on this
                // page, so the caller can tell how many pages remain.
                return Tuple.Create(secrets, lookupResultSummary.total); // return the number of records
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getSecretsBySearchText: Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get all secrets
        /// </summary>
        /// <returns>IEnumerable of SecretSummary</returns>
        public async Task<IEnumerable<SecretSummary>> ListAllSecretSummaries()
        {
            try
            {
                List<SecretSummary> secrets = new List<SecretSummary>();
                return secrets;                
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getSecretsAll: Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get Folder
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public async Task<FolderSummary> GetFolder(string folderId)
        {
            try
            {
                // folderId is concatenated into the path without encoding; a non-success status
                // throws before the body is read.
                string reqString = ApiV1Path + "/folders/" + folderId;
                
                var response = await HttpClient.GetAsync(reqString);

                response.EnsureSuccessStatusCode();

                string content = await response.Content.ReadAsStringAsync();
                
                var folderSummary = jsonConverter.DeserializeObject<FolderSummary>(content);

                return folderSummary;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getFolder: Error, folder id: {0}, {1}", folderId, ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get Secret Template List Record
        /// </summary>
        /// <returns>List of SecretTempleteRecord</returns>
        public async Task<IEnumerable<SecretTempleteRecord>> GetTemplateRecords() 
        {
            // The list and the request path are declared before the try, so the catch can include
            // the path in its log line.
            var secretTemplates = new List<SecretTempleteRecord>();
            string reqString = ApiV1Path + "/secret-templates";
            try
            {
                var response = await HttpClient.GetAsync(reqString);

                await HandleResponseErrorsAsync(response);
                string content = await response.Content.ReadAsStringAsync();
                // Parsed by hand instead of into a model: only records[].model.name and
                // records[].model.id are read, each turned into text with ToString, so a numeric
                // id becomes its decimal string.
                var templates = JObject.Parse(content)["records"];
                // If the body has no records property, the indexer yields null and the loop
                // throws; the catch then logs the path and rethrows.
                foreach (JToken template in templates)
                {
                    string templateName = template["model"]["name"].ToString();
                    string templateId = template["model"]["id"].ToString();
                    secretTemplates.Add(new SecretTempleteRecord(templateName, templateId));
                }

                return secretTemplates;
            }
            catch (Exception ex)
            {
                log.Error("Error retrieving " + reqString + ": " + ex.Message);
                throw (ex);
            }
             
        }

        /// <summary>
        /// Get the secret internal, will include all the fields
        /// </summary>
        /// <param name="secretId"></param>
        /// <returns>SecretInternalResponse</returns>
        public async Task<SecretInternalResponse> GetSecretInternal(string secretId)
        {
            try
            {
                // Reads the internals view of the secret first; its isOutOfSync flag decides
                // whether a second request is needed.
                string reqString = ApiV1Path + "/" + InternalsPath + "/" + secretId;
                var response = await HttpClient.GetAsync(reqString);
                
                await HandleResponseErrorsAsync(response);
                
                string content = await response.Content.ReadAsStringAsync();

                var secret = jsonConverter.DeserializeObject<SecretInternalResponse>(content);
                // When out of sync, the secret is fetched again from the secrets endpoint using
                // the id from the first response, and a new response object is built from that
                // body. Otherwise the first response is returned unchanged.
                if (secret.secret.isOutOfSync)
                {
                    SecretInternalResponse secretResp = new SecretInternalResponse();
                    reqString = ApiV1Path + "/" + "secrets" + "/" + secret.secret.id;
                    response = await HttpClient.GetAsync(reqString);
                    
                    await HandleResponseErrorsAsync(response);
                    
                    content = await response.Content.ReadAsStringAsync();

                    // DeserializeObject<SecretInternalResponse> will not get the correct results when you pass
                    // a specific Secret type, so we will do it manually
                    JObject jo = JObject.Parse(content);
                    secretResp.secret = (SecretInternal)jo.ToObject(typeof(SecretInternal));
                    // Each entry of items is converted separately to SecretCore and appended to
                    // the secret's items list. A body without an items array makes ja null, so the
                    // loop throws and control ends in the catch.
                    JArray ja = (JArray)jo.GetValue("items");
                    foreach (JObject job in ja)
                    {
                        SecretCore s = (SecretCore)job.ToObject(typeof(SecretCore));
                        secretResp.secret.items.Add(s);
                    }
                    return secretResp;
                }
                else
                {
                    return secret;
                }
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getSecretInternal Error: {0}", ex.Message));
                throw ex;
            }
        }
        
        /// <summary>
        /// Get the categories for a secret also called "tabs" in the client
        /// </summary>
        /// <param name="secretId"></param>
        /// <param name="fieldSlugName"></param>
        /// <returns></returns>
        public async Task<List<CategorizedListSummary>> GetCategorizedSummaries(string secretId, string fieldSlugName)
        {
            try
            {
                // Uses the v2 API. fieldSlugName selects the field whose lookup list is requested,
                // and both it and secretId go into the path unencoded.
                string reqString = ApiV2Path + "/secrets/" + secretId + "/fields/" + fieldSlugName + "/lookup";
                
                var response = await HttpClient.GetAsync(reqString);
                
                await HandleResponseErrorsAsync(response);
                
                string content = await response.Content.ReadAsStringAsync();
                
                // Deserialized as a list, so the endpoint is expected to return a bare JSON array
                // rather than a paged wrapper.
                var csl = jsonConverter.DeserializeObject<List<CategorizedListSummary>>(content);

                return csl;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getSecretLists: Error, secretId: {0}, field: {1}, {2}", secretId, fieldSlugName, ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get the secret launchers
        /// </summary>
        /// <param name="secretId"></param>
        /// <returns></returns>
        public async Task<List<LauncherDetailsV2>> GetLauncherDetails(string secretId)
        {
            try
            {
                // The v1 launcher didn't work for ports so using v2 service
                string reqString = ApiV2Path + "/secrets/" + secretId + "/launchers";
                
                var response = await HttpClient.GetAsync(reqString);
                
                await HandleResponseErrorsAsync(response);
                
                string content = await response.Content.ReadAsStringAsync();
                
                // As with the categorized summaries, the v2 body is read as a bare JSON array of
                // launcher details.
                var csl = jsonConverter.DeserializeObject<List<LauncherDetailsV2>>(content);

                return csl;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getSecretLaunchers: Error: {0}", ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Get Secret Events
        /// </summary>
        /// <param name="secretId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<LauncherRecord>> GetSecretLaunchers(string secretId)
        {

            try
            {
                // Builds the v1 internals path ending in the secret's events; the body is
                // deserialized straight into a sequence of LauncherRecord items.
                string reqString = $"{ApiV1Path}/{InternalsPath}/{secretId}/events";

                var response = await HttpClient.GetAsync(reqString);

                await HandleResponseErrorsAsync(response);

                string content = await response.Content.ReadAsStringAsync();  
                return jsonConverter.DeserializeObject<IEnumerable<LauncherRecord>>(content);
            }
            catch (Exception ex)
            {
                log.Error(String.Format("getSecretEvents Error: {0}", ex.Message));
                throw ex;
            }
        }

        #endregion HTTP

        #region Private Methods

        /// <summary>
        /// Produces one encoded key=value pair for each value of each key, joined by '&amp;' after
        /// a leading '?'. A key added twice yields two pairs, and an empty collection yields just
        /// "?".
        /// </summary>
        private static string toQueryString(NameValueCollection nvc)
        {
            var array = (
                            from key in nvc.AllKeys
                            from value in nvc.GetValues(key)
                            select string.Format(
                                "{0}={1}",
                                HttpUtility.UrlEncode(key),
                                HttpUtility.UrlEncode(value))
                        ).ToArray();
            // For take 10000, skip 0 and searchText "x&y", this returns
            // ?take=10000&skip=0&searchText=x%26y, so the ampersand in the search text cannot
            // split the query.
            return "?" + string.Join("&", array);
        }
        #endregion
    }

}
