/*
 * Gets a user into a secret held in a Secret Server repository and copies the secret's launchers
 * and computer name onto the caller's secret object. Each public operation checks that the
 * repository is unlocked, opens a child dependency-injection scope, resolves a data provider and
 * connects it before making any server call. When the server reports a restriction such as
 * checkout, comment, approval or double lock, the wizard shows a dialog through the navigation
 * service. It repeats until access is granted, a blocking state is shown to the user, or the user
 * cancels. The only state shared across calls is a cache of double-lock passwords keyed by
 * repository id.
 */
using Autofac;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.LocalStorage.Exceptions;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Models;
using SS = Zendedex.ConnectionManager.SecretServer.Constants.Constants;
using MvvmCross.Navigation;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Resolved through the ISecretServerSecretManager interface; the navigation service supplies
    /// every dialog, so these methods expect to run where dialogs can be shown.
    /// </summary>
    class SecretServerSecretManager : ISecretServerSecretManager
    {
        /// <summary>
        /// Root scope from which each operation begins its own child scope, so every data provider
        /// is a fresh instance that is disposed when that operation's using block ends.
        /// </summary>
        private readonly ILifetimeScope _lifetimeScope;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;
        private readonly IMvxNavigationService _navigationService;
        private readonly IConfigurationManager _configurationManager;
        private readonly Core.Localization.ILocalization _localization;
        /// <summary>
        /// Keyed by repository id, not secret id, so a later successful double-lock unlock in the
        /// same repository overwrites the stored password; the concurrent dictionary tolerates
        /// wizards running at the same time.
        /// </summary>
        private readonly ConcurrentDictionary<string, SecureString> _doubleLockCache = new ConcurrentDictionary<string, SecureString>();

        public SecretServerSecretManager(ILifetimeScope lifetimeScope,
                                         ISecretRepositoriesProvider secretRepositoriesProvider,
                                         IMvxNavigationService navigationService,
                                         IConfigurationManager configurationManager,
                                         Core.Localization.ILocalization localization)
        {
            _lifetimeScope = lifetimeScope;
            _secretRepositoriesProvider = secretRepositoriesProvider;
            _navigationService = navigationService;
            _configurationManager = configurationManager;
            _localization = localization;
        }

        /// <summary>
        /// Property names that count as the target host when deriving ComputerName; GetComputerName
        /// compares them against lower-cased property names.
        /// </summary>
        private static readonly string[] launcherProperties = new string[] { SS.LauncherConnectPropertyName, SS.LauncherRdpPropertyName, SS.LauncherSshPropertyName };

        /// <summary>
        /// Entry point for interactive access. It reads the current state, then loops through the
        /// private overload until the error is None, and returns the same secret instance with
        /// Launchers and ComputerName filled in.
        /// </summary>
        public async Task<SecretServerSecret> AccessSecretWizard(SecretServerSecret secret)
        {
            // Called for its checks and unlock prompt rather than for the returned repository: it
            // maps a missing repository, rejects a non-Secret Server type, and asks the user to
            // unlock a locked one before AccessSecret, which would otherwise throw.
            var repository = await GetSecretServerSecretRepository(secret.SecretRepositoryId).ConfigureAwait(false);

            var secretData = await AccessSecret(secret).ConfigureAwait(false);

            // Each pass resolves one restriction, and the dialog's result may carry a new one. For
            // example, SecretApprovalRequired leads to an approval request, which comes back as
            // SecretPendingApproval, and the next pass shows the notice and cancels.
            while (secretData.AccessSecretError != AccessSecretError.None)
            {
                switch (secretData.AccessSecretError)
                {
                    case AccessSecretError.SecretPendingApproval:

                        // These three states cannot be resolved from the client, so the user is
                        // told why, and the wizard ends as a cancellation.
                        await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(
                            Resources.SecretCheckedOutWarning,
                            null, null, null,
                            Resources.Ok, null, null))
                            .ConfigureAwait(false);

                        // OperationCanceledException is the signal callers get for every path
                        // where access does not happen, whether the user dismissed a dialog or the
                        // state blocks access.
                        throw new OperationCanceledException();

                    case AccessSecretError.SecretApprovalExpired:

                        await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(
                            Resources.YourSecretApprovalHasExpired,
                            null, null, null,
                            Resources.Ok, null, null))
                            .ConfigureAwait(false);

                        throw new OperationCanceledException();

                    case AccessSecretError.SecretRequestThrottleCountExceeded:

                        await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(
                            Resources.SecretRequestThrottleCountExceed,
                            null, null, null,
                            Resources.Ok, null, null))
                            .ConfigureAwait(false);

                        throw new OperationCanceledException();

                    default:
                        // forceReAccess is false here, so a checkout-required secret shows the
                        // checkout dialog instead of checking out silently. Codes outside the
                        // overload's switch make it throw NotSupportedException, which escapes the
                        // loop.
                        secretData = await AccessSecretWizard(secret, secretData, false).ConfigureAwait(false);
                        break;
                }
            }

            // Set again from the final data because the loop may end on the data returned by
            // AccessSecret or by any dialog step.
            secret.Launchers = secretData.Launchers;
            secret.ComputerName = GetComputerName(secretData);

            return secret;
        }

        /// <summary>
        /// Returns the value of the first property whose lower-cased name is in launcherProperties
        /// and whose value is not empty. It returns null when Properties is null or nothing
        /// matches; the constants are compared exactly as stored.
        /// </summary>
        private string GetComputerName(SecretData secretData)
        {
            return secretData.Properties?.FirstOrDefault(
                    p => launcherProperties.Contains(p.Name.ToLowerInvariant()) && !string.IsNullOrEmpty(p.Value))
                ?.Value;
        }

        /// <summary>
        /// Gets the repository and prepares it for use. Lookup failures become
        /// SecretServerEntityNotFoundException, and other repository types become
        /// NotSupportedException.
        /// </summary>
        private async Task<SecretRepository> GetSecretServerSecretRepository(string secretRepositoryId)
        {
            SecretRepository repository;
            try
            {
                repository = _secretRepositoriesProvider.GetRepository(secretRepositoryId);
            }
            catch (EntityNotFoundException)
            {
                throw new SecretServerEntityNotFoundException();
            }

            if (repository.Type != SecretRepositoryType.SecretServer)
                throw new NotSupportedException();

            if (repository.IsLocked)
            {
                // The configuration manager may prompt the user. The repository is read again
                // afterwards because the earlier object still reports the state from before the
                // unlock.
                await _configurationManager.UnlockRepository(secretRepositoryId).ConfigureAwait(false);

                repository = _secretRepositoriesProvider.GetRepository(secretRepositoryId);
                // A repository that is still locked after the unlock attempt is treated as a user
                // cancel.
                if (repository.IsLocked)
                    throw new OperationCanceledException();
            }

            return repository;
        }

        /// <summary>
        /// Unlike the wizard, this gives no unlock prompt: a locked repository raises
        /// InvalidOperationException with the localized message.
        /// </summary>
        public async Task CheckinSecret(SecretServerSecret secret)
        {
            var repository = _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);
            if (repository.IsLocked)
                throw new InvalidOperationException(Resources.ServiceConnectionLocked);

            // The provider is connected and used inside the scope; it is disposed when the
            // check-in finishes or throws.
            using (var dependencyInjectionScope = _lifetimeScope.BeginLifetimeScope())
            {
                ISecretServerDataProvider dataProvider = dependencyInjectionScope.Resolve<ISecretServerDataProvider>();

                await dataProvider.Connect(repository).ConfigureAwait(false);

                await dataProvider.CheckinSecret(secret.Id).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Performs one non-interactive access attempt. On success it returns restricted secret
        /// data and updates the secret. Otherwise it returns the state with its AccessSecretError
        /// for the caller to resolve, and the secret is left unchanged.
        /// </summary>
        public async Task<SecretData> AccessSecret(SecretServerSecret secret)
        {
            var repository = _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);
            if (repository.IsLocked)
                throw new InvalidOperationException(Resources.ServiceConnectionLocked);

            SecretData secretData = null;
            using (var dependencyInjectionScope = _lifetimeScope.BeginLifetimeScope())
            {
                ISecretServerDataProvider dataProvider = dependencyInjectionScope.Resolve<ISecretServerDataProvider>();

                await dataProvider.Connect(repository);

                secretData = await dataProvider.GetSecretState(secret.Id).ConfigureAwait(false);

                // An approval-required secret that already has a pending request is reported as
                // SecretPendingApproval. This stops the wizard from opening a second request
                // dialog and makes it show the pending notice instead.
                if (secretData.AccessSecretError == AccessSecretError.SecretApprovalRequired)
                {
                    var secretAccessRequests = await dataProvider.GetSecretAccessRequests(secret.Id).ConfigureAwait(false);
                    var pendingSecretAccessRequest = secretAccessRequests.FirstOrDefault(r => r.IsPending);

                    if (pendingSecretAccessRequest != null)
                        secretData.AccessSecretError = AccessSecretError.SecretPendingApproval;
                }

                if (secretData.AccessSecretError == AccessSecretError.None)
                {
                    // GetSecretState only reports the access state, so a second call fetches the
                    // restricted data that carries launchers and properties. That data replaces
                    // the state object that is returned.
                    secretData = await dataProvider.GetRestrictedSecretData(new RestrictSecret { SecretId = secret.Id }).ConfigureAwait(false);
                    secret.Launchers = secretData.Launchers;
                    secret.ComputerName = GetComputerName(secretData);
                }
            }

            return secretData;
        }

        /// <summary>
        /// Same dispatch as the wizard step, but with forceReAccess true. For
        /// SecretCheckoutRequired this checks the secret out directly with no dialog; other
        /// restrictions still show their dialogs.
        /// </summary>
        public Task<SecretData> UnlockSecret(SecretServerSecret secret, SecretData secretData)
        {
            return AccessSecretWizard(secret, secretData, true);
        }

        /// <summary>
        /// Resolves a single restriction and returns the data produced by that step, which may
        /// itself carry a further error. It does not loop; AccessSecretWizard does.
        /// </summary>
        private async Task<SecretData> AccessSecretWizard(SecretServerSecret secret, SecretData secretData, bool forceReAccess)
        {
            var repository = _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);
            if (repository.IsLocked)
                throw new InvalidOperationException(Resources.ServiceConnectionLocked);

            SecretData result = null;
            switch (secretData.AccessSecretError)
            {
                // This state is normally intercepted by the public wizard before it gets here;
                // reaching it through UnlockSecret ends the call with InvalidOperationException.
                case AccessSecretError.SecretApprovalExpired:
                    throw new InvalidOperationException();
                case AccessSecretError.SecretCheckoutRequired:
                    result = await accessSecret(secret, repository, forceReAccess).ConfigureAwait(false);
                    break;
                case AccessSecretError.SecretCommentAndCheckoutRequired:
                    // Comment-and-checkout uses the same dialog as the comment-only case, and the
                    // flag tells the dialog that a checkout is also needed.
                    result = await promptForCommentRequired(secret, repository, true).ConfigureAwait(false);
                    break;
                case AccessSecretError.SecretApprovalRequired:
                    result = await promptForNewSecretApproval(secret, repository).ConfigureAwait(false);
                    break;
                case AccessSecretError.SecretCommentRequired:
                    result = await promptForCommentRequired(secret, repository, false).ConfigureAwait(false);
                    break;
                case AccessSecretError.DoubleLockPasswordRequired:
                    result = await accessDoubleLockSecret(secret, repository).ConfigureAwait(false);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return result;
        }

        /// <summary>
        /// The comment dialog gets a connected provider, the ticket systems and the current user,
        /// and performs the access itself. Because the navigation is awaited inside the using
        /// block, the provider is still alive for the whole dialog.
        /// </summary>
        private async Task<SecretData> promptForCommentRequired(SecretServerSecret secret, SecretRepository repository, bool isCheckoutRequired = false)
        {
            using (var dependencyInjectionScope = _lifetimeScope.BeginLifetimeScope())
            {
                var secretAccessRequest = new UnlockSecretRequest
                {
                    DataProvider = dependencyInjectionScope.Resolve<ISecretServerDataProvider>(),
                    Secret = secret,
                    IsCheckoutRequired = isCheckoutRequired
                };

                await secretAccessRequest.DataProvider.Connect(repository).ConfigureAwait(false);

                // Populate ticket systems
                secretAccessRequest.TicketSystems = (await secretAccessRequest.DataProvider.GetTicketSystems().ConfigureAwait(false)).ToArray();

                secretAccessRequest.User = secretAccessRequest.DataProvider.GetCurrentUser();

                var secretCommentDialogResult = await _navigationService.Navigate<SecretCommentRequiredDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(secretAccessRequest).ConfigureAwait(false);

                // A false Result means the dialog was dismissed, and it becomes
                // OperationCanceledException for the whole wizard.
                if (!secretCommentDialogResult.Result)
                    throw new OperationCanceledException();

                SecretData secretData = secretCommentDialogResult.SecretData;

                // Launchers and ComputerName are copied only when the dialog's data grants access;
                // any other error is passed back for the wizard loop to handle.
                if (secretData.AccessSecretError == AccessSecretError.None)
                {
                    secret.Launchers = secretData.Launchers;
                    secret.ComputerName = GetComputerName(secretData);
                }

                return secretData;
            }
        }

        /// <summary>
        /// Shows the double-lock password dialog with a connected provider and the current user. No
        /// ticket systems are loaded here, unlike the comment and approval paths.
        /// </summary>
        private async Task<SecretData> accessDoubleLockSecret(SecretServerSecret secret, SecretRepository repository)
        {
            using (var dependencyInjectionScope = _lifetimeScope.BeginLifetimeScope())
            {
                UnlockSecretRequest accessSecretRequest = new UnlockSecretRequest
                {
                    DataProvider = dependencyInjectionScope.Resolve<ISecretServerDataProvider>(),
                    Secret = secret
                };

                await accessSecretRequest.DataProvider.Connect(repository).ConfigureAwait(false);

                accessSecretRequest.User = accessSecretRequest.DataProvider.GetCurrentUser();

                var accessSecretDialogResult = await _navigationService.Navigate<SecretDoubleLockAccessDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(accessSecretRequest).ConfigureAwait(false);

                if (!accessSecretDialogResult.Result)
                    throw new OperationCanceledException();

                SecretData secretData = accessSecretDialogResult.SecretData;

                if (secretData.AccessSecretError == AccessSecretError.None)
                {
                    // The password is cached only after the server accepted it, which is known
                    // when the returned error is None.
                    _doubleLockCache[secret.SecretRepositoryId] = accessSecretDialogResult.Password;
                    secret.Launchers = secretData.Launchers;
                    secret.ComputerName = GetComputerName(secretData);
                }
                return secretData;
            }
        }

        private async Task<SecretData> getDoubleLockedSecretData(ISecretServerDataProvider dataProvider, SecretServerSecret secret, SecureString doubleLockPassword)
        {
            SecretData secretData = null;
            var restrictSecret = new RestrictSecret
            {
                SecretId = secret.Id,
                DoubleLockPassword = new NetworkCredential(string.Empty, doubleLockPassword).Password
            };

            try
            {
                secretData = await dataProvider.GetRestrictedSecretData(restrictSecret).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }

            return secretData;
        }

        /// <summary>
        /// Cancels one open access request and then reports the state after the cancellation,
        /// updating the secret if access is now granted.
        /// </summary>
        public async Task<SecretData> CancelSecretAccessRequest(SecretServerSecret secret)
        {
            var repository = _secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);
            if (repository.IsLocked)
                throw new InvalidOperationException(Resources.ServiceConnectionLocked);

            using (var dependencyInjectionScope = _lifetimeScope.BeginLifetimeScope())
            {
                ISecretServerDataProvider dataProvider = dependencyInjectionScope.Resolve<ISecretServerDataProvider>();

                await dataProvider.Connect(repository).ConfigureAwait(false);
                var secretAccessRequests = await dataProvider.GetSecretAccessRequests(secret.Id).ConfigureAwait(false);

                // Open means not completed. Sorting ascending by RequestDate and taking the first
                // item selects the open request with the earliest date.
                var openRequests = secretAccessRequests.Where(r => !r.IsCompleted).OrderBy(r => r.RequestDate).ToList();
                var latestRequest = openRequests.FirstOrDefault();

                if (latestRequest != null)
                {
                    // Cancel the secret access request
                    latestRequest = await dataProvider.CancelSecretAccessRequest(latestRequest.Id).ConfigureAwait(false);
                }

                // The state is read again after the cancel to see whether approval is still
                // needed.
                SecretData secretData = await dataProvider.GetRestrictedSecretData(new RestrictSecret { SecretId = secret.Id }).ConfigureAwait(false);

                if (secretData.AccessSecretError == AccessSecretError.SecretApprovalRequired)
                {
                    // If the cancel succeeded but other open requests existed, one of them is
                    // still waiting. For example, with two open requests, cancelling the earliest
                    // leaves one, so the result becomes SecretPendingApproval instead of prompting
                    // for a new request.
                    if (latestRequest != null && latestRequest.IsCanceled && openRequests.Count > 1)
                        secretData.AccessSecretError = AccessSecretError.SecretPendingApproval;
                }
                else if (secretData.AccessSecretError == AccessSecretError.None)
                {
                    secret.Launchers = secretData.Launchers;
                    secret.ComputerName = GetComputerName(secretData);
                }

                return secretData;
            }
        }

        /// <summary>
        /// Handles checkout. With forceDataAccess the secret is checked out directly; otherwise the
        /// checkout dialog runs with this scope's provider.
        /// </summary>
        private async Task<SecretData> accessSecret(SecretServerSecret secret, SecretRepository repository, bool forceDataAccess)
        {
            SecretData secretData;
            using (var dependencyInjectionScope = _lifetimeScope.BeginLifetimeScope())
            {
                ISecretServerDataProvider dataProvider = dependencyInjectionScope.Resolve<ISecretServerDataProvider>();

                await dataProvider.Connect(repository).ConfigureAwait(false);

                if (forceDataAccess)
                {
                    // Silent checkout used by UnlockSecret, where the caller already chose to
                    // re-access the secret.
                    secretData = await dataProvider.CheckoutSecret(secret).ConfigureAwait(false);
                }
                else
                {
                    UnlockSecretRequest accessSecretRequest = new UnlockSecretRequest
                    {
                        DataProvider = dataProvider,
                        Secret = secret,
                        IsCheckoutRequired = true
                    };

                    var accessSecretDialogResult = await _navigationService.Navigate<SecretCheckoutRequiredDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(accessSecretRequest).ConfigureAwait(false);

                    if (!accessSecretDialogResult.Result)
                        throw new OperationCanceledException();

                    secretData = accessSecretDialogResult.SecretData;
                }

                if (secretData.AccessSecretError == AccessSecretError.None)
                {
                    // After a successful checkout, restricted data is fetched so that the returned
                    // data and the secret's launchers come from the same call as the other success
                    // paths.
                    secretData = await dataProvider.GetRestrictedSecretData(new RestrictSecret { SecretId = secret.Id }).ConfigureAwait(false);
                    secret.Launchers = secretData.Launchers;
                    secret.ComputerName = GetComputerName(secretData);
                }
            }
            return secretData;
        }

        /// <summary>
        /// Shows the approval request dialog with ticket systems and the current user. The dialog
        /// submits the request using the connected provider.
        /// </summary>
        private async Task<SecretData> promptForNewSecretApproval(SecretServerSecret secret, SecretRepository repository)
        {
            using (var dependencyInjectionScope = _lifetimeScope.BeginLifetimeScope())
            {
                var unlockSecretRequest = new UnlockSecretRequest
                {
                    DataProvider = dependencyInjectionScope.Resolve<ISecretServerDataProvider>(),
                    Secret = secret
                };

                await unlockSecretRequest.DataProvider.Connect(repository).ConfigureAwait(false);

                unlockSecretRequest.TicketSystems = (await unlockSecretRequest.DataProvider.GetTicketSystems().ConfigureAwait(false)).ToArray();

                unlockSecretRequest.User = unlockSecretRequest.DataProvider.GetCurrentUser();

                var unlockSecretResponse = await _navigationService.Navigate<SecretAccessRequestDialogViewModel, UnlockSecretRequest, UnlockSecretResponse>(unlockSecretRequest).ConfigureAwait(false);

                if (!unlockSecretResponse.Result)
                    throw new OperationCanceledException();

                SecretData secretData = unlockSecretResponse.SecretData;

                // If approval is still required and a pending request now exists, for example the
                // one just submitted, the result becomes SecretPendingApproval. The wizard then
                // shows the pending notice instead of opening the request dialog again.
                if (secretData.AccessSecretError == AccessSecretError.SecretApprovalRequired)
                {
                    var secretAccessRequests = await unlockSecretRequest.DataProvider.GetSecretAccessRequests(secret.Id).ConfigureAwait(false);
                    var currentSecretAccessRequest = secretAccessRequests.FirstOrDefault(r => r.IsPending);

                    if (currentSecretAccessRequest != null)
                    {
                        secretData.AccessSecretError = AccessSecretError.SecretPendingApproval;
                    }
                }
                else if (secretData.AccessSecretError == AccessSecretError.None)
                {
                    secret.Launchers = secretData.Launchers;
                    secret.ComputerName = GetComputerName(secretData);
                }

                return secretData;
            }
        }
    }
}
