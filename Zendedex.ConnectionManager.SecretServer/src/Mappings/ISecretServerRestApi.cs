/*
 * Declares the REST calls made against Secret Server: tokens, current user, version, license,
 * folder and secret summaries, secret retrieval, launching, access requests, ticket systems,
 * favorites and acknowledgements. Several secret reads and updates return a tuple pairing the
 * model with a BadRequestResponse instead of a single value. HttpClient is settable, so the client
 * the requests go through is supplied from outside the implementation.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    /// <summary>
    /// Resolved per dependency, so each consumer receives its own client instance and HttpClient
    /// setting.
    /// </summary>
    interface ISecretServerRestApi
    {
        HttpClient HttpClient { get; set; }
        Task<TokenResponse> RequestToken(string username, string passwordOrToken);
        Task<CurrentUserModel> GetCurrentUser();
        Task<VersionResponse> GetVersion();
        Task<LicenseResponse> GetLicense();
        Task<IEnumerable<FolderSummary>> GetFoldersByParent(string expand);
        Task<IEnumerable<FolderSummary>> SearchFolders(string expand, GetEntitiesRequest request);
        Task<FolderSummary> GetFolder(string id);
        Task<IEnumerable<SecretTempleteRecord>> GetTemplateRecords();
        Task<IEnumerable<SecretSummary>> GetSecretSummaries(string expand);
        /// <summary>
        /// Returns one page of summaries as a list paired with an int.
        /// </summary>
        Task<Tuple<List<SecretSummary>,int>> GetSecretSummaryPage(GetEntitiesRequest request, int page, int pageSize);
        Task<IEnumerable<SecretSummary>> ListAllSecretSummaries();
        Task<Tuple<SecretModel, BadRequestResponse>> GetSecretModel(string id);
        Task<IEnumerable<LauncherRecord>> GetSecretLaunchers(string id);
        /// <summary>
        /// Launch by individual values; the overload below takes the same request as a single
        /// LaunchSecretArgs object.
        /// </summary>
        Task<LaunchedSecretRecord> LaunchSecret(string id, string passwordType, string computerSelector, string ticketNumber, bool forceCheckOut);
        Task<IEnumerable<TicketSystemModel>> GetTicketSystems();
        Task<Tuple<SecretModel, BadRequestResponse>> UpdateRestrictedSecret(string id, SecretRestrictedArgs args);
        Task<SecretAccessModel> CreateSecretAccess(SecretAccessCreateArgs args);
        Task<IEnumerable<SecretAccessModel>> GetSecretAccesses(string id);
        Task<SecretAccessActionResultModel> UpdateSecretAccess(SecretAccessUpdateArgs args);
        Task<TokenResponse> RefreshToken(string key);
        Task<SecretSummary> GetRestrictedSecretSummary(string id, SecretRestrictedArgs args);
        Task<SecretInternalResponse> GetSecretInternal(string id);
        Task<ConnectionManagerSettingsResponse> GetConnectionManagerSettings();
        Task<IEnumerable<SecretSummary>> ListSecretSummaries();
        /// <summary>
        /// The result is a single bool wrapped in a one-element tuple, read through Item1.
        /// </summary>
        Task<Tuple<bool>> SetSecretFlag(string secretId, bool isCheckedOut);
        Task<IEnumerable<string>> ListSecretNames();
        /// <summary>
        /// Pairs a bool with a list of strings; isSecretCheckedOutReasonOn is passed through with
        /// the secret id.
        /// </summary>
        Task<Tuple<bool, IEnumerable<string>>> CheckSecretState(string secretId, bool isSecretCheckedOutReasonOn);
        Task<SecretDetailStateViewModel> GetSecretDetailState(string secretId);
        Task<SecretResponseCodeModel> GetSecretResponseCode(string secretId);
        Task<List<LauncherDetailsV2>> GetLauncherDetails(string secretId);
        Task<LaunchedSecretRecord> LaunchSecret(LaunchSecretArgs args);
        Task<List<CategorizedListSummary>> GetCategorizedSummaries(string parentId, string categoryType);
        /// <summary>
        /// Unrestricted read; the next overload adds SecretRestrictedArgs, and both return the
        /// model with a BadRequestResponse.
        /// </summary>
        Task<Tuple<SecretModel, BadRequestResponse>> GetSecret(string secretId);
        Task<Tuple<SecretModel, BadRequestResponse>> GetSecret(string secretId, SecretRestrictedArgs restrictions);
        Task<IEnumerable<string>> GetFavoriteSecretsAsync();
        Task<Tuple<bool>> SetSecretFavoritedAsync(string secretId, bool isFavorite);
        Task<Tuple<bool, IEnumerable<string>>> GetAcknowledgementsSignedUnsigned(string pageIdText, bool isEnabled);
    }
}
