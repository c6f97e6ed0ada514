/*
 * Implements ISecretServerDataProvider by sending every Secret Server REST request through the
 * retrying connection's ExecuteWithRetry and converting the replies into common models with
 * AutoMapper. AttachConnection passes a connection to the retrying wrapper, Connect configures its
 * repository, and every other method reads the wrapper's Connection and RestClient. Fetching a
 * secret chains several requests: the secret itself, its launchers, the names behind its list
 * fields, and recording flags for each launcher. Only the recording-flag lookup and the settings
 * request catch their failures; errors from the other calls propagate to the caller.
 */
using Autofac.Features.OwnedInstances;
using AutoMapper;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using ConnectionManagerSettings = Zendedex.ConnectionManager.Common.Models.ConnectionManagerSettings;

namespace Mappings
{
    class SecretServerDataAdapter : ISecretServerDataProvider
    {
        private readonly IRetryingSecretServerConnection _connection;
        private readonly IMapper _mapper;
        private readonly IMvxLog _log;

        #region Initialization

        /// <summary>
        /// Only the Value of the Owned wrapper is kept; the wrapper itself is not stored here.
        /// </summary>
        public SecretServerDataAdapter(Owned<IRetryingSecretServerConnection> connection, IMapper mapper, IMvxLogProvider logProvider)
        {
            _connection = connection.Value;
            _mapper = mapper;
            _log = logProvider.GetLogFor<SecretServerDataAdapter>();
        }

        #endregion

        public void AttachConnection(ISecretServerConnection connection)
        {
            _connection.Initialize(connection);
        }

        public Task Connect(SecretRepository repository)
        {
            return _connection.ConfigureRepository(repository);
        }

        #region Secret Operations

        /// <summary>
        /// When the server allows the state method, the lighter detail-state call is mapped
        /// straight to SecretData. Otherwise the full GetSecretData path runs, which also loads
        /// launchers and list fields.
        /// </summary>
        public async Task<SecretData> GetSecretState(string secretId)
        {
            if (_connection.Connection.IsSecretStateMethodAllowed)
            {
                var secret = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetSecretDetailState(secretId), null);
                return _mapper.Map<SecretDetailStateViewModel, SecretData>(secret);
            }
            return await GetSecretData(secretId).ConfigureAwait(false);
        }

        public async Task<SecretData> GetSecretData(string secretId)
        {
            var result = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetSecret(secretId), null).ConfigureAwait(false);
            // The reply is a pair. Item1 is mapped when present; otherwise Item2 is mapped, and
            // the AccessSecretError on the result decides whether enrichment follows.
            var data = result.Item1 != null ? _mapper.Map<SecretData>(result.Item1) : _mapper.Map<SecretData>(result.Item2);
            // Enrichment dereferences Item1, so this branch relies on a None error only coming
            // from a mapped Item1.
            if (data.AccessSecretError == AccessSecretError.None)
            {
                var secret = result.Item1;
                // True only when checkout is enabled, the secret is checked out, and the checkout
                // user id formatted as text equals the current user's Id. For example,
                // CheckOutUserId 42 matches a user Id of "42".
                data.IsCheckedOutByMe = secret.CheckOutEnabled == true && secret.CheckedOut == true && $"{secret.CheckOutUserId}" == GetCurrentUser().Id;
                data.Launchers = await GetSecretLaunchers(secretId).ConfigureAwait(false);
                // Fills or removes entries of data.Properties in place.
                await SetFileFields(secretId, data.Properties).ConfigureAwait(false);
                // Recording indicators are best-effort. On failure the error is logged and the
                // secret is still returned, with indicators left as mapped.
                try
                {
                    var internalRecord = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetSecretInternal(secretId), null).ConfigureAwait(false);
                    data.Launchers.ForEach((l) =>
                    {
                        // Internal launchers are matched by their typeId as text against the
                        // launcher Id. A launcher with no match, or one whose isRecorded is not
                        // true, shows no indicator.
                        var launcher = internalRecord.launchers.FirstOrDefault((l2) => l2.typeId.ToString() == l.Id);
                        l.ShowRecordingIndicator = launcher?.isRecorded == true;
                    });
                }
                catch (Exception ex)
                {
                    _log.Error($"Failed to grab recording indicators {ex}");
                }
            }
            return data;
        }

        public async Task<IEnumerable<SecretTemplate>> GetSecretTemplates()
        {
            var result = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetTemplateRecords(), null);
            return _mapper.Map<IEnumerable<SecretTempleteRecord>, IEnumerable<SecretTemplate>>(result);
        }

        public async Task<IEnumerable<TicketSystem>> GetTicketSystems()
        {
            var result = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetTicketSystems(), null);
            // Only ticket systems whose Active is exactly true are kept; a null Active is dropped.
            return _mapper.Map<IEnumerable<TicketSystemModel>, IEnumerable<TicketSystem>>(result.Where(x => x.Active == true));
        }

        public async Task<AccessSecretResult> RequestSecretAccess(AccessSecret accessSecret)
        {
            var request = _mapper.Map<SecretAccessCreateArgs>(accessSecret);
            var result = await _connection.ExecuteWithRetry(() => _connection.RestClient.CreateSecretAccess(request), null);
            var mapped = _mapper.Map<AccessSecretResult>(result);
            // A newly created access request counts as a success when its mapped status is
            // pending.
            mapped.IsSuccess = mapped.IsPending;
            return mapped;
        }

        public async Task<IEnumerable<AccessSecretResult>> GetSecretAccessRequests(string secretId)
        {
            var requests = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetSecretAccesses(secretId), null).ConfigureAwait(false);
            return _mapper.Map<IEnumerable<SecretAccessModel>, IEnumerable<AccessSecretResult>>(requests);
        }

        public async Task<AccessSecretResult> CancelSecretAccessRequest(string secretAccessId)
        {
            // int.Parse throws on a non-numeric id before any request is sent. The update sets the
            // request's status to Canceled.
            var result = await _connection.ExecuteWithRetry(() => _connection.RestClient.UpdateSecretAccess(new SecretAccessUpdateArgs()
            {
                SecretAccessRequestId = int.Parse(secretAccessId),
                Status = SecretAccessModelStatus.Canceled
            }), null);
            var mapped = _mapper.Map<AccessSecretResult>(result);
            // The cancel counts as a success only when the mapped result reports the request as
            // canceled.
            mapped.IsSuccess = mapped.IsCanceled;
            return mapped;
        }

        public async Task CheckinSecret(string secretId)
        {
            // Forces a check-in through the restricted-update call. The reply is discarded.
            await _connection.ExecuteWithRetry(() => _connection.RestClient.UpdateRestrictedSecret(
            secretId, new SecretRestrictedArgs() { ForceCheckIn = true }), null).ConfigureAwait(false);
        }

        public async Task<SecretData> CheckoutSecret(SecretServerSecret secret)
        {
            // The only check on this call's reply is for null. The secret is then read again
            // through GetSecretState, so the caller receives its checkout status after this call.
            var result = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetSecretResponseCode(secret.Id), null).ConfigureAwait(false);
            if (result == null) { throw new Exception("Internal error, API response is null."); }
            var data = await GetSecretState(secret.Id).ConfigureAwait(false);
            return data;
        }

        /// <summary>
        /// Follows the same steps as GetSecretData, but the secret request carries arguments mapped
        /// from the RestrictSecret.
        /// </summary>
        public async Task<SecretData> GetRestrictedSecretData(RestrictSecret restrictSecret)
        {
            var rstrctArgs = _mapper.Map<SecretRestrictedArgs>(restrictSecret);
            var result = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetSecret(restrictSecret.SecretId, rstrctArgs), null);
            var data = result.Item1 != null ? _mapper.Map<SecretData>(result.Item1) : _mapper.Map<SecretData>(result.Item2);
            if (data.AccessSecretError == AccessSecretError.None)
            {
                var secret = result.Item1;
                data.IsCheckedOutByMe = secret.CheckOutEnabled == true && secret.CheckedOut == true && $"{secret.CheckOutUserId}" == GetCurrentUser().Id;
                data.Launchers = await GetSecretLaunchers(restrictSecret.SecretId).ConfigureAwait(false);
                await SetFileFields(restrictSecret.SecretId, data.Properties).ConfigureAwait(false);
                try
                {
                    var launcherRecord = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetSecretInternal(restrictSecret.SecretId), null);
                    data.Launchers.ForEach((l) =>
                    {
                        var launcher = launcherRecord.launchers.FirstOrDefault((l2) => l2.typeId.ToString() == l.Id);
                        l.ShowRecordingIndicator = launcher?.isRecorded == true;
                    });
                }
                catch (Exception ex)
                {
                    _log.Error($"Failed to grab recording indicators {ex}");
                }
            }

            return data;
        }

        private async Task SetFileFields(string secretId, List<SecretProperty> properties)
        {
            // ToList takes a copy because the loop removes items from properties. Iterating
            // properties directly would fail once a removal changes the list.
            var fileFields = properties.Where(prp => prp.IsList).ToList();
            foreach (var fileField in fileFields)
            {
                var fileFieldDetails = await _connection
                    .ExecuteWithRetry(() => _connection.RestClient.GetCategorizedSummaries(secretId, fileField.FieldSlugName), null)
                    .ConfigureAwait(false);
                if (fileFieldDetails.Any())
                {
                    // Summary names are joined with commas, so "a.txt" and "b.txt" become
                    // "a.txt,b.txt".
                    fileField.Value = string.Join(",", fileFieldDetails.Select(x => x.Name));
                }
                else
                {
                    // A list field with no summaries is dropped, so it never reaches the caller.
                    properties.Remove(fileField);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the user held by the connection. The checkout comparison above reads its Id.
        /// </summary>
        public SecretUser GetCurrentUser()
        {
            return _connection.Connection.User;
        }

        #region Secret Launchers

        private async Task<List<SecretLauncher>> GetSecretLaunchers(string secretId)
        {
            // Version 2 uses the launcher-details endpoint; any other value falls back to the
            // older launcher call.
            int versionToGet = _connection.Connection.GetSecretLaunchersMethodVersion;

            if (versionToGet == 2)
            {
                var launcherDetails = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetLauncherDetails(secretId), null).ConfigureAwait(false);
                // FILE-type launchers are excluded on both paths.
                return _mapper.Map<IEnumerable<SecretLauncher>>(launcherDetails).Where(l => l.Type != SecretType.FILE).ToList();
            }

            var launcherRecords = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetSecretLaunchers(secretId), null).ConfigureAwait(false);
            return _mapper.Map<IEnumerable<SecretLauncher>>(launcherRecords).Where(l => l.Type != SecretType.FILE).ToList();
        }

        #endregion

        #region / Connection Manager

        /// <summary>
        /// Any failure yields a warning and defaults that allow both local connections and saving
        /// Secret Server credentials. Callers therefore never see an exception from this method.
        /// </summary>
        public async Task<ConnectionManagerSettings> GetConnectionManagerSettings()
        {
            try
            {
                var settingsResponse = await _connection.ExecuteWithRetry(() => _connection.RestClient.GetConnectionManagerSettings(), null);
                return _mapper.Map<ConnectionManagerSettings>(settingsResponse);
            }
            catch (Exception ex)
            {
                _log.Warn($"Failed to grab the user's connection manager settings {ex}");
                return new ConnectionManagerSettings()
                {
                    AllowLocalConnections = true,
                    AllowSavingSecretServerCredentials = true
                };
            }
        }

        #endregion
    }
}
