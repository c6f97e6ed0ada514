/*
 * Decides whether a URL's host may be used by comparing it with the configured allowed domains. An
 * unconfigured or empty list allows every host, and a missing, relative or unparsable URL is
 * always refused. The check runs synchronously and is only wrapped in a completed task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Interfaces;

namespace Zendedex.ConnectionManager.Core.ProtocolHandler
{
    /// <summary>
    /// Checks that the domain for the passed Url has been entered by a user
    /// </summary>
    internal class DomainValidationManager : IDomainValidationManager
    {
        private readonly IAppSettings _appSettings;
        private readonly IMvxLog _log;

        public DomainValidationManager(IAppSettings appSettings, IMvxLogProvider logProvider)
        {
            _appSettings = appSettings;
            _log = logProvider.GetLogFor<DomainValidationManager>();
        }

        public Task<bool> CheckIsDomainAllowed(string url)
        {
            var domainAllowed = false;

            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out var serverUri))
            {
                var domains = _appSettings.AllowedDomains;
                // Host matching is exact apart from case, so a subdomain of an allowed host does
                // not pass.
                domainAllowed = domains == null || !domains.Any() || domains.Contains(serverUri.Host, StringComparer.OrdinalIgnoreCase);

                if (!domainAllowed)
                {
                    // domains is never null or empty here, since either case would have set
                    // domainAllowed to true.
                    _log.Debug("Host " + serverUri.Host + " is not allowed. Allowed hosts: " + string.Join(", ", domains));
                }
            }
            else
            {
                _log.Debug("Url is incorrect: " + url);
            }

            return Task.FromResult(domainAllowed);
        }
    }
}
