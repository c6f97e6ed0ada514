/*
 * Turns JSON files dropped into the configured protocol handler folder into sessions. A
 * folder-polling loop (WaitForData) reads each file whose name carries this process's id,
 * deserializes it into a key/value dictionary, deletes the file and enqueues the dictionary. A
 * second loop (DequeueDataAndProcess) drains the queue and runs each request through a key check,
 * a domain check, TLS validation and URL approval before starting a session. Both loops start from
 * the constructor and share one cancellation source, which Stop triggers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ProtocolHandler;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// LocalProcessProtocolHandlerManager
    /// </summary>
    /// <seealso cref="Zendedex.ConnectionManager.Core.Managers.IProtocolHandlerManager" />
    ///<inheritdoc />
    internal class ProtocolHandlerManager : IProtocolHandlerManager
    {
        /// <summary>
        /// Set on a thread-pool thread by StartWatching, so it stays null until that queued work
        /// has run.
        /// </summary>
        private Task _loadTask;
        private Task _watchTask;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Keys a protocol file may carry, compared case-insensitively; any other key makes
        /// ValidateData show a warning dialog before the request goes further.
        /// </summary>
        private readonly List<string> _validProtocolKeys = new List<string>
        {
            ProtocolHandlerDefines.TargetUrl,
            ProtocolHandlerDefines.Guid,
            ProtocolHandlerDefines.LauncherType,
            ProtocolHandlerDefines.SessionGuid,
            ProtocolHandlerDefines.ApiVersion,
            ProtocolHandlerDefines.JitAccessReasonGuid
        };
        private readonly ISessionManager _sessionManager;
        private readonly IMvxJsonConverter _mvxJsonConverter;
        private readonly IConfigurationManager _configurationManager;
        private readonly ITlsValidatonManager _tlsValidatonManager;
        private readonly ISecretServerUrlApprovalManager _secretServerUrlApprovalManager;
        private readonly IMvxNavigationService _navigationService;
        private readonly IDomainValidationManager _domainValidationManager;
        private readonly IMvxLog _logger;
        /// <summary>
        /// Filled by WaitForData and drained by DequeueDataAndProcess, which run concurrently, so a
        /// thread-safe queue is used.
        /// </summary>
        private readonly ConcurrentQueue<Dictionary<string, string>> _protocolHandlerData = new ConcurrentQueue<Dictionary<string, string>>();
        /// <summary>
        /// Shared by both loops; cancelling it ends each one at its next Task.Delay.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolHandlerManager" /> class.
        /// </summary>
        /// <param name="appSettings">The application settings.</param>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="mvxJsonConverter">The MVX json converter.</param>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <param name="tlsValidatonManager">The Tls Validaton Manager</param>
        /// <param name="secretServerUrlApprovalManager">The Secret Server Url Approval Manager</param>
        /// <param name="navigationService">MvvmCross navigation service</param>
        /// <param name="domainValidationManager">domain validation manager</param>
        public ProtocolHandlerManager(IAppSettings appSettings, ISessionManager sessionManager, IMvxLogProvider loggerFactory, IMvxJsonConverter mvxJsonConverter, 
            IConfigurationManager configurationManager, ITlsValidatonManager tlsValidatonManager, 
            ISecretServerUrlApprovalManager secretServerUrlApprovalManager, IMvxNavigationService navigationService, IDomainValidationManager domainValidationManager)
        {
            _appSettings = appSettings;
            _sessionManager = sessionManager;
            _mvxJsonConverter = mvxJsonConverter;
            _configurationManager = configurationManager;
            _tlsValidatonManager = tlsValidatonManager;
            _secretServerUrlApprovalManager = secretServerUrlApprovalManager;
            _navigationService = navigationService;
            _domainValidationManager = domainValidationManager;
            _logger = loggerFactory.GetLogFor<ProtocolHandlerManager>();
            // Not awaited; the two loops start in the background and the constructor returns at
            // once.
            Task.Run(StartWatching);
        }

        /// <summary>
        /// Stop watching
        /// </summary>
        public async Task Stop()
        {
            // Both loops only see cancellation inside Task.Delay, so each may finish its current
            // pass before stopping.
            _cts.Cancel();
            // The load task catches its own OperationCanceledException and ends normally, so it is
            // awaited without a try block.
            await _loadTask.ConfigureAwait(false);
            try
            {
                // The watch loop has no handler around its delay, so cancellation ends this task
                // as cancelled and the exception is swallowed here.
                await _watchTask.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void StartWatching()
        {
            _loadTask = DequeueDataAndProcess();
            _watchTask = WaitForData();
        }

        private async Task WaitForData()
        {
            // User settings are loaded before the folder path is read, and only once; later
            // changes to the path are not picked up by this loop.
            await _configurationManager.LoadUserSettings().ConfigureAwait(false);
            var folderPath = _appSettings.ProtocolHandlerFolder;
            while (true)
            {
                try
                {
                    // The folder is rechecked on every pass, so it may be created or removed while
                    // the loop runs.
                    var folder = new DirectoryInfo(folderPath);

                    if (folder.Exists)
                    {
                        // If reading or deserializing one file throws, the exception leaves
                        // ForEach, the remaining files wait for the next pass, and the failing
                        // file is retried because its delete was skipped.
                        folder
                            .GetFiles()
                            .Where(o => o.Extension == ProtocolHandlerDefines.ProtocolHandlerFileExtension)
                            .ToList()
                            .ForEach(CheckAndCopyProtocolHandlerFile);

                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error accessing protocol handler folder {folderPath}, {ex}");
                }

                // Polls every 100 ms; an error in the pass above is logged and the loop keeps
                // going.
                await Task.Delay(100, _cts.Token).ConfigureAwait(false);
            }
        }

        private async Task DequeueDataAndProcess()
        {
            try
            {
                while (true)
                {
                    // Drains every queued request before sleeping, so a burst of files is handled
                    // without a 10 ms pause between items.
                    while (_protocolHandlerData.TryDequeue(out var data))
                    {
                        try
                        {
                            // Checks run in a fixed order: unexpected keys, then domain, then TLS,
                            // then approval. A failed check drops the request silently and moves
                            // on.
                            var ok = await ValidateData(data);
                            if (!ok)
                            {
                                continue;
                            }
                            var protocolReq = GetProtocolHandlerSecret(data);
                            var check2Ok = await _domainValidationManager.CheckIsDomainAllowed(protocolReq.Url).ConfigureAwait(false);
                            if (!check2Ok)
                            {
                                continue;
                            }
                            var tlsResult = await _tlsValidatonManager.Validate(protocolReq.Url).ConfigureAwait(false);
                            if (!tlsResult.IsSuccess)
                            {
                                continue;
                            }

                            // Only a true result starts a session; false drops the request.
                            bool byPassAnsweredButUnknown = await _secretServerUrlApprovalManager.ProcessSecretServerUrlApproval(protocolReq.Url).ConfigureAwait(false);

                            //This is information from the customer about whether they want to proceed or not after seeing an informative message
                            if (byPassAnsweredButUnknown)
                            {
                                // Replace changes every occurrence of the redirection text in the
                                // URL, not only the first.
                                protocolReq.Url = protocolReq.Url.Replace(ApplicationConstants.AdvanceHttpsRedirection, ApplicationConstants.AdvanceLocalHostHttpsRedirection);
                                // Carries the TLS step's bypass decision into the session request.
                                protocolReq.BypassHttpsErrors = tlsResult.BypassHttpsErrors;

                                await _sessionManager.StartSession(protocolReq).ConfigureAwait(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure for one request is logged with its key names only, never
                            // values, and the loop carries on with the next item.
                            _logger.Debug($"Error processing protocol handler parameters {string.Join(",", data?.Keys ?? Enumerable.Empty<string>())}, {ex}");
                        }
                    }

                    await Task.Delay(10, _cts.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Normal shutdown path reached through Stop.
                _logger.Debug("Cancellation request received");
            }
            catch (Exception ex)
            {
                // Any other exception escaping the loop ends processing for good; later queued
                // files are not handled.
                _logger.Error($"Error processing protocol handler data, {ex}");
            }
        }

        /// <summary>
        /// Copies the known keys into a ProtocolHandlerSecret; a missing key leaves its property
        /// unset.
        /// </summary>
        private ProtocolHandlerSecret GetProtocolHandlerSecret(Dictionary<string, string> data)
        {
            var ps = new ProtocolHandlerSecret { Name = ProtocolHandlerDefines.TargetUrl };

            if (data.TryGetValue(ProtocolHandlerDefines.TargetUrl, out string urlValue))
            {
              ps.Url = urlValue;
            }
            if (data.TryGetValue(ProtocolHandlerDefines.Guid, out string guidValue))
            {
                ps.Guid = guidValue;
            }
            if (data.TryGetValue(ProtocolHandlerDefines.SessionGuid, out string sessionGuidValue))
            {
                ps.SessionGuid = sessionGuidValue;
            }
            if (data.TryGetValue(ProtocolHandlerDefines.LauncherType, out string launchByValue))
            {
                ps.LauncherType = launchByValue;
            }
            if (data.TryGetValue(ProtocolHandlerDefines.ApiVersion, out string apiVersionValue))
            {
                ps.ApiVersion = apiVersionValue;
            }

            // Example: a URL ending in SecretsUrlEnding with ApiVersion "2" gets that ending
            // replaced by prefix + "2" + postfix. With no ApiVersion, the null concatenates as an
            // empty string.
            if (!string.IsNullOrEmpty(ps.Url) && ps.Url.EndsWith(ApplicationConstants.SecretsUrlEnding, StringComparison.CurrentCultureIgnoreCase))
            {
                ps.Url = ps.Url.Replace(ApplicationConstants.SecretsUrlEnding, ApplicationConstants.SecretsUrlEndingPrefix + ps.ApiVersion + ApplicationConstants.SecretsUrlEndingPostFix);
            }

            return ps;
        }

        private async Task<bool> ValidateData(Dictionary<string, string> data)
        {
            // Collects keys that are not in the allowed list. Example: keys {TargetUrl, foo} give
            // ["foo"], which triggers the dialog.
            var keys = data.Keys.Where(CanProcessProtocolHandler).ToList();
            if (keys.Count > 0)
            {
                string maliciousKeys = string.Join(", ", keys);
                int errorCode = 0;
                string errorMessage = string.Format(Localization.Lang_SuspiciousProtocolQueryParameterDetectedX, errorCode);
                _logger.Warn(errorMessage);

                // Shows the unexpected key names in a warning confirmation and awaits the user's
                // answer, which decides whether processing continues.
                var notificationResult = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                       new ConfirmationRequest(
                           Localization.Lang_Warning,
                           maliciousKeys,
                               null,
                       null));

                return (bool)notificationResult;
            }

            // With only allowed keys, or no keys at all, the request passes without prompting.
            return true;
        }

        /// <summary>
        /// Checks the and copy protocol handler file.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <exception cref="System.Exception" />
        private void CheckAndCopyProtocolHandlerFile(FileInfo fileInfo)
        {
            // A file that fails the name check is still deleted below, so files left for another
            // process id are removed too.
            if (CheckIsProtocolHandlerFile(fileInfo.FullName))
            {
                var content = File.ReadAllText(fileInfo.FullName);
                // The whole file must deserialize as a flat string-to-string dictionary.
                var keyValuePair = _mvxJsonConverter.DeserializeObject<Dictionary<string, string>>(content);
                _protocolHandlerData.Enqueue(keyValuePair);
            }

            // Runs only after a successful read and enqueue, or after a failed name check, so each
            // accepted file is enqueued at most once.
            File.Delete(fileInfo.FullName);
        }

        /// <summary>
        /// Checks if the file name is determined to be a protocol handler file
        /// </summary>
        /// <param name="fileName">Filename</param>
        /// <returns>bool</returns>
        private bool CheckIsProtocolHandlerFile(string fileName)
        {
            try
            {
                // Names take the form processId_guid with any text after a second underscore
                // ignored. Example: "4321_<guid>" passes only when ApplicationProcessId is 4321
                // and the second part parses as a Guid.
                var fileNameWithOutExtenstion = Path.GetFileNameWithoutExtension(fileName);
                string[] parameterValues = fileNameWithOutExtenstion.Split(new[] { '_' } , StringSplitOptions.RemoveEmptyEntries);
                // A name with no underscore, or only one non-empty segment, cannot carry both
                // values and is rejected.
                if (parameterValues.Length < 2)
                {
                    return false;
                }

                return int.TryParse(parameterValues[0], out var processId) &&
                       Guid.TryParse(parameterValues[1], out var guid) &&
                       _appSettings.ApplicationProcessId == processId;
            }
            catch (Exception ex)
            {
                // Exceptions here are logged and treated as "not a protocol handler file", so the
                // caller deletes the file.
                _logger.Error(string.Format(Localization.CannotRetrieveProtocolHandlerParameters, fileName, ex));
                return false;
            }
        }

        /// <summary>
        /// Trues to prevent protocol handler override with sensitive keys
        /// </summary>
        /// <param name="key">key to check</param>
        private bool CanProcessProtocolHandler(string key)
        {
            // Returns true for keys outside the allowed list, so ValidateData uses it to pick out
            // the unexpected keys.
            return !_validProtocolKeys.Contains(key, StringComparer.OrdinalIgnoreCase);
        }
    }
}
