/*
 * Decides whether a connection to an https server URL may proceed, based on how its TLS
 * certificate checks out. It asks the user when the certificate has errors that may be accepted.
 * Validate rejects empty, relative and non-https URLs with a notice. It then runs a
 * CertificateValidator and reads its recorded SSL policy errors and chain statuses. Errors the
 * bypass provider already knows are passed without a dialog. Otherwise DisplayWarningMessage
 * builds a description and either blocks, or asks twice before handing the errors to the provider
 * to remember. Each path ends in a TlsValidationResult: (true, false) when there were no errors,
 * (true, true) when errors were accepted, and (false, false) otherwise.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.ProtocolHandler;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal class TlsValidatonManager : ITlsValidatonManager
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ILocalization _localizationHelper;
        private readonly ITlsValidationBypassProvider _tlsValidationBypassProvider;
        private readonly IAppSettings _appSettings;
        private readonly IMvxLog log;

        #region nonerror x509ChainStatus

        /// <summary>
        /// Chain statuses that, on their own, still let the user accept the certificate. Matching
        /// uses List.Contains, so it is by equality: a status value carrying several flags at once
        /// matches none of these and blocks.
        /// </summary>
        private static readonly System.Collections.Generic.List<X509ChainStatusFlags> nonErrorChainStatus = new System.Collections.Generic.List<X509ChainStatusFlags>()
        {
            X509ChainStatusFlags.CtlNotSignatureValid,
            X509ChainStatusFlags.CtlNotTimeValid,
            X509ChainStatusFlags.CtlNotValidForUsage,
            X509ChainStatusFlags.NotTimeValid,
            X509ChainStatusFlags.NotValidForUsage,
            X509ChainStatusFlags.OfflineRevocation,
            X509ChainStatusFlags.RevocationStatusUnknown
        };

        #endregion

        public TlsValidatonManager(IMvxNavigationService navigationService, IMvxLogProvider logProvider, ILocalization localizationHelper, ITlsValidationBypassProvider tlsValidationBypassProvider, IAppSettings appSettings)
        {
            _navigationService = navigationService;
            _localizationHelper = localizationHelper;
            _tlsValidationBypassProvider = tlsValidationBypassProvider;
            _appSettings = appSettings;
            // The logger is created once for this type and shared by every call.
            log = logProvider.GetLogFor<TlsValidatonManager>();
        }

        public async Task<TlsValidationResult> Validate(string url)
        {
            // Null and empty are both rejected with ArgumentNullException, before any dialog is
            // shown.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                log.Error("Unable to validate cert connecting to invalid URI");
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest("Unable to connect", null, null, null, "_ok")).ConfigureAwait(false);
                return new TlsValidationResult(false, false);
            }

            var host = uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);
            var urlValue = $"{uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped)}{uri.GetComponents(UriComponents.Path | UriComponents.KeepDelimiter, UriFormat.Unescaped)}";

            // Only https is checked, since a plain http address has no certificate; the user sees
            // urlValue in the notice and the call fails.
            if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                log.Warn("Not making HTTP request for url: "+urlValue);
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest("HTTP Security Notification", urlValue, null, null, "_ok")).ConfigureAwait(false);
                return new TlsValidationResult(false, false);
            }

            // Revocation checking is on unless the app setting turns it off.
            var certificateValidator = new CertificateValidator(uri, !_appSettings.DisableCheckCertificateRevocationList);

            try
            {
                await certificateValidator.CheckCertificate().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                // A null policy result means the validator recorded nothing to judge by, so only a
                // generic error is shown.
                if (certificateValidator.SslPolicyErrors == null)
                {
                    log.Error(
                        $"Unable to validate cert error: {ex}");
                    await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                        new NotificationRequest("Certificate Validation Error",
                            urlValue,
                            null, null, "_ok")).ConfigureAwait(false);
                    return new TlsValidationResult(false, false);
                }

                // The check threw, but the policy result is None; this is treated the same as a
                // check that did not throw.
                if (certificateValidator.SslPolicyErrors == SslPolicyErrors.None)
                {
                    log.Debug("There were no SSL Policy errors: " + host);
                    return new TlsValidationResult(true, false);
                }

                // Errors the provider already knows for this URI and these chain statuses skip the
                // dialog and report as accepted, just as after a confirmation.
                if (AreErrorsBypassed(uri, certificateValidator))
                {
                    return new TlsValidationResult(true, true);
                }

                var result = await this.DisplayWarningMessage(uri, certificateValidator);

                return result;
            }

            log.Debug("There were no SSL Policy errors: " + host);
            return new TlsValidationResult(true, false);
        }

        private async Task<TlsValidationResult> DisplayWarningMessage(Uri uri,
            CertificateValidator certificateValidator)
        {
            bool canContinue = true;
            var message = new StringBuilder();

            // The "one issue" wording is used when there is exactly one chain status, or when the
            // policy errors are anything other than chain errors alone.
            if (certificateValidator.ChainStatuses.Length == 1 ||
                certificateValidator.SslPolicyErrors.Value != SslPolicyErrors.RemoteCertificateChainErrors)
            {
                message.Append("There is one issue with the certificate retrieved from ");
            }
            else
            {
                message.Append("There are multiple issues with the certificate retrieved from ");
            }

            message.Append("the remote server. ");

            // SslPolicyErrors is compared by equality. Each branch below is taken only when that
            // single flag is set; any combination falls to the final else and blocks.
            if (certificateValidator.SslPolicyErrors.Value == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                canContinue = false; //no certificate at all cannot be accepted
                message.Append("The certificate is not available.");
            }
            else if (certificateValidator.SslPolicyErrors.Value == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                canContinue = false; //a name mismatch cannot be accepted
                var host = uri.GetComponents(UriComponents.Host, UriFormat.Unescaped);
                message.Append("The host name in the URI does not match the subject name of the SSL certificate. The certificate is for '");
                message.Append(certificateValidator.CertificateSubject);
                message.Append("', but you are connecting to '");
                message.Append(host);
                message.Append("'.");
            }
            else if (certificateValidator.SslPolicyErrors.Value == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                if (certificateValidator.ChainStatuses.Length > 0)
                {
                    message.Append("The following chain errors were found:\r\n");
                }

                // Every status is listed, even the tolerated ones. A single blocking status is
                // enough to clear canContinue; a later status never sets it back to true.
                for (int i = 0; i < certificateValidator.ChainStatuses.Length; i++)
                {
                    var x509ChainStatus = certificateValidator.ChainStatuses[i];
                    // An untrusted root is acceptable only when the certificate signed itself. A
                    // chain that ends in an unknown authority blocks.
                    if (x509ChainStatus.Status == X509ChainStatusFlags.UntrustedRoot)
                    {
                        if (!certificateValidator.IsSelfSigned)
                        {
                            canContinue = false; //untrusted but not self-signed cannot be accepted
                        }
                    }
                    else if (!nonErrorChainStatus.Contains(x509ChainStatus.Status))
                    {
                        canContinue = false; //it's some sort of chain error not on the list
                    }

                    message.Append("- ");
                    message.Append(GetCertErrorMessage(x509ChainStatus, certificateValidator));

                    // Lines are joined with CRLF and no separator follows the last one, so the
                    // question appended later starts after exactly one blank line.
                    if (i < certificateValidator.ChainStatuses.Length - 1)
                    {
                        message.Append("\r\n");
                    }
                }
            }
            else
            {
                canContinue = false; //a combination of policy errors cannot be accepted
            }

            if (canContinue)
            {
                // The description is logged before the question is added, so the log holds the
                // findings only.
                log.Warn(message.ToString());
                message.Append("\r\n\r\nDo you want to continue?");
                var messageString = message.ToString();

                var displayResult = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new ConfirmationRequest("Validation Errors",
                        messageString,
                        null, null));
                // Two confirmations are needed before errors are remembered. Declining either one
                // returns (false, false) without storing anything.
                if ((bool)displayResult)
                {
                    log.Info("User clicked No");
                    var keepGoingResult = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                        new ConfirmationRequest(
                            "Do you wish to continue despite the issues above?",
                            null, null, null));

                    if ((bool)keepGoingResult)
                    {
                        // The errors are stored only after the second confirmation, so later calls
                        // can pass through AreErrorsBypassed without asking.
                        RememberBypassedErrors(uri, certificateValidator);
                        return new TlsValidationResult(true, true);
                    }
                    return new TlsValidationResult(false, false);
                }
                else
                {
                    log.Error("No user entered");
                    return new TlsValidationResult(false, false);
                }
            }
            else
            {
                // Blocking errors get an OK-only notice; the user has no way to override them.
                var messageString = message.ToString();
                log.Error(messageString);

                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new NotificationRequest("Validation Errors",
                        messageString,
                        null, null, "_ok")).ConfigureAwait(false);
                return new TlsValidationResult(false, false);
            }
        }

        private bool AreErrorsBypassed(Uri uri, CertificateValidator certificateValidator)
        {
            // The provider decides using the URI and the full chain-status array, the same pair
            // RememberBypassedErrors hands it.
            var bypassed = _tlsValidationBypassProvider.AreErrorsBypassed(uri, certificateValidator.ChainStatuses);
            if (bypassed)
            {
                log.Info(string.Format("Skipping connection certificate validation because the errors were manually accepted or ignored: {0}", uri));
                return true;
            }
            return false;
        }

        private void RememberBypassedErrors(Uri uri, CertificateValidator certificateValidator)
        {
            // This passes the same URI and statuses that AreErrorsBypassed looks up, so what is
            // stored here is what a later Validate asks about.
            _tlsValidationBypassProvider.RememberBypassedErrors(uri, certificateValidator.ChainStatuses);
        }

        /// <summary>
        /// Gives the text for one bullet of the chain-error list.
        /// </summary>
        private string GetCertErrorMessage(X509ChainStatus chainStatus, CertificateValidator certificateValidator)
        {
            switch (chainStatus.Status)
            {
                case X509ChainStatusFlags.UntrustedRoot:
                    // A self-signed root gets a fixed phrase instead of the platform's status
                    // text.
                    if (certificateValidator.IsSelfSigned)
                    {
                        return "Certificate is self signed.";
                    }
                    // The status text is stripped of leading and trailing CR and LF, so the
                    // CRLF-joined bullets don't produce blank lines.
                    return chainStatus.StatusInformation.Trim('\n', '\r');

                default:
                    return chainStatus.StatusInformation.Trim('\n', '\r');
            }
        }



    }

}
