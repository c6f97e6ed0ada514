/*
 * Keeps a per-server approval cache, stored as encrypted JSON in the app data folder.
 * ProcessSecretServerUrlApproval loads the cache lazily and reduces the URL to its scheme and
 * server. It returns a cached yes, shows a notice for a cached no, and otherwise asks the user,
 * then caches the answer and saves it in the background. ContainsUrlDomain answers from the same
 * cache by host, and Unload drops the cache so the next call reloads it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Core.Dialogs;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal class SecretServerUrlApprovalManager : ISecretServerUrlApprovalManager
    {
        private readonly IMvxLog _log;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Null until Load runs and again after Unload; keys are scheme-and-server strings, values
        /// the user's yes or no.
        /// </summary>
        private ConcurrentDictionary<string, bool> _approvals;
        private readonly IMvxJsonConverter _jsonSerialzer;
        private readonly IMvxNavigationService _navigationService;
        private readonly IEncryptionAlgorythm _encryption;

        /// <summary>
        /// One slot, so background saves write the file one at a time.
        /// </summary>
        private readonly SemaphoreSlim _approvalSemaphoreSlim = new SemaphoreSlim(1, 1);

        public SecretServerUrlApprovalManager(IAppSettings appSettings, IMvxJsonConverter jsonSerialzer, IEncryptionAlgorythm encryption, IMvxNavigationService navigationService, IMvxLogProvider logProvider)
        {
            _appSettings = appSettings;
            _jsonSerialzer = jsonSerialzer;

            _encryption = encryption;
            _navigationService = navigationService;
            _log = logProvider.GetLogFor<SecretServerUrlApprovalManager>();
        }

        private string ApprovalsFilePath => Path.Combine(_appSettings.AppDataFolder, _appSettings.ApprovedSsUrlStorageFileName);

        public void Load()
        {
            // Loads only once; later calls reuse the in-memory dictionary until Unload clears it.
            if (_approvals == null)
            {
                try
                {
                    // A missing file still makes the read below fail, so the catch yields an empty
                    // dictionary; any decryption or parse failure ends the same way.
                    if (!File.Exists(ApprovalsFilePath))
                    {
                        Directory.CreateDirectory(_appSettings.AppDataFolder);
                    }

                    var text = _encryption.Decrypt(File.ReadAllText(ApprovalsFilePath));
                    _approvals = _jsonSerialzer.DeserializeObject<ConcurrentDictionary<string, bool>>(text);
                }
                catch
                {
                    _approvals = new ConcurrentDictionary<string, bool>();
                }
            }
        }

        private Task Save()
        {
            return Task.Run(async () =>
            {
                try
                {
                    await _approvalSemaphoreSlim.WaitAsync().ConfigureAwait(false);

                    // Serializes the whole current dictionary, so each write replaces the file
                    // with every answer cached so far.
                    var text = _encryption.Encrypt(_jsonSerialzer.SerializeObject(_approvals));
                    File.WriteAllText(ApprovalsFilePath, text);
                }
                catch { }
                finally
                {
                    _approvalSemaphoreSlim.Release();
                }
            });
        }

        public async Task<bool> ProcessSecretServerUrlApproval(string url)
        {
            Load();

            //verify the url is valid
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var serverUri))
            {
                throw new ArgumentException("Invalid Server Url: " + url);
            }

            // Only scheme, host and port are kept, so all paths on one server share a single
            // approval entry.
            var schemeAndServer = serverUri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);

            if (_approvals.TryGetValue(schemeAndServer, out var urlApproved))
            {
                _log.Debug("Server Url approved in list: " + schemeAndServer);
                if (urlApproved)
                {
                    return urlApproved;
                }

                // A stored refusal is not asked again: the user only sees a notice and the call
                // returns false.
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest("You are connecting to a new server", url)).ConfigureAwait(false);
                return urlApproved;
            }

            //Ask user to approve url
            var response = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest("Do you want to connect to: ", schemeAndServer));
            // The answer is cached even when it is a refusal, so later calls for this server take
            // the branch above.
            _approvals[schemeAndServer] = (bool)response;

            // Not awaited: the result returns before the encrypted file is written, and write
            // errors are swallowed inside Save.
            _ = Save();
            _log.Debug("Caching approval for url: " + schemeAndServer);

            return (bool)response;
        }

        /// <summary>
        /// True when an approved URL lies on the given domain (approval is matched by domain, so any
        /// URL on an approved domain passes without a dialog).
        /// </summary>
        public bool ContainsUrlDomain(string urlDomain)
        {
            Load();
            // Only approved entries count; each key is parsed back into a URI and only its host is
            // compared, ignoring scheme, port and case.
            return !string.IsNullOrEmpty(urlDomain) && _approvals.Any(a => a.Value &&
                Uri.TryCreate(a.Key, UriKind.Absolute, out var approved) &&
                string.Equals(approved.Host, urlDomain, StringComparison.OrdinalIgnoreCase));
        }

        public void Unload()
        {
            // Forces the next call to reread the approvals from disk.
            _approvals = null;
        }
    }
}
