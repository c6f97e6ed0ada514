/*
 * Drives the app's configuration state by reading and setting _appSettings.ApplicationMode,
 * resolving the local storage location, activating or unlocking the active secret repository,
 * connecting to and disconnecting from the Secret Server, and opening the dialog that fits each
 * mode. Public entry points such as LoadUserSettings, ProcessConfiguration, UnlockConfiguration,
 * EnableEncryptedMode and ReconnectExistingRepository branch on the current mode and hand work to
 * private steps such as CheckDatabaseConnection and UpdateAppSettingsAndConnectToDb. The shared
 * state is the mode held in IAppSettings and the repository provider's active repository. Methods
 * usually set the mode before navigating, and many then publish
 * RestrictionsToConfigurationChangedMessage. Several entry points catch exceptions and pass them
 * to the error processing manager instead of rethrowing.
 */
namespace Zendedex.ConnectionManager.Core.Managers
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using AutoMapper;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using MvvmCross.Plugin.Messenger;
    using MvvmCross.ViewModels;
    using Zendedex.ConnectionManager.Common;
    using Zendedex.ConnectionManager.Common.Constants;
    using Zendedex.ConnectionManager.Common.Interfaces;
    using Zendedex.ConnectionManager.Common.Interfaces.Repository;
    using Zendedex.ConnectionManager.Common.Interfaces.Security;
    using Zendedex.ConnectionManager.Common.Models;
    using Zendedex.ConnectionManager.Core.Constants;
    using Core.Localization;
    using Zendedex.ConnectionManager.Core.Messages;
    using Zendedex.ConnectionManager.Core.Models;
    using Zendedex.ConnectionManager.Core.Models.Exceptions;
    using Zendedex.ConnectionManager.Core.Models.Messaging;
    using Zendedex.ConnectionManager.Core.ProtocolHandler;
    using Zendedex.ConnectionManager.ExternalStorage;
    using Zendedex.ConnectionManager.LocalStorage;
    using Zendedex.ConnectionManager.SecretServer;
    using Zendedex.ConnectionManager.SecretServer.Exceptions;
    using Zendedex.ConnectionManager.SecretServer.Messages;
    using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
    // The configuration pages this manager opens, joined to the dialogs that do their jobs.
    using ConfigurationRepositoryTypeViewModel = Zendedex.ConnectionManager.Core.Dialogs.ViewModels.SelectApplicationModeDialogViewModel;
    using ConfigurationRepositorySettingsSecretServerViewModel = Zendedex.ConnectionManager.Core.Dialogs.ViewModels.ConnectSecretServerDialogViewModel;
    using ConfigurationRepositorySettingsViewModel = Zendedex.ConnectionManager.Core.Dialogs.ViewModels.ConfigurationSecretServersDialogViewModel;
    using ConfigurationPageViewModel = Zendedex.ConnectionManager.Core.Dialogs.ViewModels.ConfigurationSecretServersDialogViewModel;
    using ConfigurationUnlockViewModel = Zendedex.ConnectionManager.Core.Dialogs.ViewModels.LoginLocalStorageDialogViewModel;
    
    /// <summary>
    /// Handles configuration operations
    /// </summary>
    internal partial class ConfigurationManager : IConfigurationManager
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxMessenger _mvxMessenger;
        private readonly ISecretRepositoriesProvider _repository;
        private readonly ISecretServerConnectionManager _secretServerConnectionManager;
        private readonly IErrorProcessingManager _errorProcessingManager;
        private readonly IAppWaitStateManager _appWaitStateManager;
        private readonly IPublicKeyFingerprintStorageManager _publicKeyFingerprintStorageManager;
        private readonly ITlsValidationBypassProvider _tlsValidationBypassProvider;
        private readonly IMvxLog _logger;
        /// <summary>
        /// MvvmCross messenger subscriptions are held weakly by default, so this token is kept in a
        /// field to keep the repository-disconnected handler alive for the lifetime of this
        /// manager.
        /// </summary>
        private readonly MvxSubscriptionToken _repositoryDisconnect;
        /// <summary>
        /// Keeps the subscription for user-confirmed connection deletions alive for the same reason
        /// as the token above.
        /// </summary>
        private readonly MvxSubscriptionToken _deleteConnectionToken;
        private readonly IUserSettingsProvider _userSettingsProvider;
        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly ISecretServerConnectAssistance _secretServerConnectAssistance;
        private readonly IOneTimeLaunchOptionsManager _oneTimeLaunchOptionsManager;
        private readonly IValidation _validationService;
        private readonly ILocalStorageFacade _localStorage;
        private readonly IExportImportLocalStorage _exportImportLocalStorage;
        private readonly ISecretServerUrlApprovalManager _secretServerUrlApprovalManager;

        /// <summary>
        /// Constructor for ConfigurationManager
        /// </summary>
        /// <param name="navigationService">The navigation</param>
        /// <param name="mvxMessenger">The messenger</param>
        /// <param name="mvxLogProvider">Instance of MvxLogProvider</param>
        /// <param name="repository">Instance of SecretRepositoriesProvider</param>
        /// <param name="secretServerConnectionManager">Instance of SecretServerConnectionManager</param>
        /// <param name="errorProcessingManager">Instance of ErrorProcessingManager</param>
        /// <param name="appWaitStateManager">Instance of AppWaitStateManager</param>
        /// <param name="userSettingsProvider">Instance of IUserSettingsProvider</param> 
        /// <param name="appSettings">Instance of IAppSettings</param>
        /// <param name="localization">Instance of ILocalization</param>
        /// <param name="secretServerConnectAssistance">Instance of ISecretServerConnectAssistance</param>
        /// <param name="oneTimeLaunchOptionsManager">Instance of OneTimeLaunchOptionsManager</param>
        /// <param name="validation">Instance of IValidationResultProvider</param>
        /// <param name="localStorage">Instance of LocalStorageProvider</param>
        /// <param name="exportImportManager">Instance of IExportImportManager</param>
        /// <param name="secretServerUrlApprovalManager">Instance of urlApproval</param>
        /// <param name="publicKeyFingerprintStorageManager">Instance of publicKeyFingerprintStorageManager</param>
        /// <param name="tlsValidationBypassProvider">Provides instance that is used to bypass TLS validation for comparison</param>
        public ConfigurationManager(
            IMvxNavigationService navigationService,
            IMvxMessenger mvxMessenger,
            IMvxLogProvider mvxLogProvider,
            ISecretRepositoriesProvider repository,
            ISecretServerConnectionManager secretServerConnectionManager,
            IErrorProcessingManager errorProcessingManager,
            IAppWaitStateManager appWaitStateManager,
            IUserSettingsProvider userSettingsProvider,
            IAppSettings appSettings,
            ILocalization localization,
            ISecretServerConnectAssistance secretServerConnectAssistance,
            IOneTimeLaunchOptionsManager oneTimeLaunchOptionsManager,
            IValidation validation,
            ILocalStorageFacade localStorage,
            IExportImportLocalStorage exportImportManager,
            ISecretServerUrlApprovalManager secretServerUrlApprovalManager,
            IPublicKeyFingerprintStorageManager publicKeyFingerprintStorageManager,
            ITlsValidationBypassProvider tlsValidationBypassProvider)
        {
            _navigationService = navigationService;
            _mvxMessenger = mvxMessenger;
            _repository = repository;
            _secretServerConnectionManager = secretServerConnectionManager;
            _errorProcessingManager = errorProcessingManager;
            _appWaitStateManager = appWaitStateManager;
            _userSettingsProvider = userSettingsProvider;
            _appSettings = appSettings;
            _localization = localization;
            _secretServerConnectAssistance = secretServerConnectAssistance;
            _localStorage = localStorage;
            _oneTimeLaunchOptionsManager = oneTimeLaunchOptionsManager;
            _exportImportLocalStorage = exportImportManager;
            _publicKeyFingerprintStorageManager = publicKeyFingerprintStorageManager;
            _validationService = validation;
            _tlsValidationBypassProvider = tlsValidationBypassProvider;
            // The logger is obtained from the provider here and is not kept as a provider, so
            // every log line in this class is tagged with ConfigurationManager.
            _logger = mvxLogProvider.GetLogFor<ConfigurationManager>();
            _secretServerUrlApprovalManager = secretServerUrlApprovalManager;
            // Subscribing in the constructor means the handlers receive messages from the moment
            // the manager is created, before any configuration method has run.
            _repositoryDisconnect =
                _mvxMessenger.Subscribe<RepositoryDisconnectedMessage>(OnRepositoryDisconnected);
            _deleteConnectionToken = _mvxMessenger.Subscribe<ConnectionDeletionConfirmedByUserMessage>(
                OnConnectionDeleteConfirmed);
        }
    
        /// <summary>
        /// Returns true if configuration unlocked: its storage is loaded and the app is not locked
        /// (a locked start, or a login closed without the password).
        /// </summary>
        public bool IsConfigurationUnlocked =>
            _appSettings.ApplicationMode != ApplicationMode.UserLocked &&
            _appSettings.ApplicationMode != ApplicationMode.UsingOtp &&
            !_appSettings.IsAppInLockedMode && _localStorage.IsLocalStorageLoaded;
    
        /// <summary>
        /// Loads user settings
        /// </summary>
        public async Task LoadUserSettings()
        {
            // The secure mode is set up before the mode check, so the EncryptedModeEnabled value
            // read below reflects it.
            await SetSecureMode();
    
            // Only the LocationNotSelected mode resolves a storage location here. In every other
            // mode the method goes straight to SetRepository with the mode unchanged.
            if (_appSettings.ApplicationMode == ApplicationMode.LocationNotSelected)
            {
                await ValidateDataLocationExists();
    
                if (LocalStorageLocation != null)
                {
                    // The location is validated only when one exists, and the validation runs
                    // before the mode is chosen from it.
                    await ValidateLocalStorageLocation(
                        LocalStorageLocation);
                    // An encrypted store needs its master password first, so a found location
                    // gives WaitForUnlockLocalStorage when encrypted and
                    // LoadConfigurationFromLocalStorage when not.
                    _appSettings.ApplicationMode = EncryptedModeEnabled
                        ? ApplicationMode.WaitForUnlockLocalStorage
                        : ApplicationMode.LoadConfigurationFromLocalStorage;
                }
                else
                {
                    // With no location at all, the app is treated as having no repositories, which
                    // CheckDatabaseConnection later sends to the mode selection dialog.
                    _appSettings.ApplicationMode = ApplicationMode.NoRepositoriesConfigured;
                }
            }
    
            // Runs for every starting mode, including those rewritten above, with the repository
            // that is active at this point.
            await SetRepository(_repository.ActiveRepository).ConfigureAwait(false);
        }
    
        /// <summary>
        /// Process global settings
        /// </summary>
        public async Task ProcessGlobalSettings()
        {
            // The mode is changed only when GetExistsAsync reports false. When it reports true,
            // the current mode is left untouched.
            if (!await GetExistsAsync().ConfigureAwait(false))
            {
                _appSettings.ApplicationMode = ApplicationMode.Initialization;
            }
        }
    
        /// <summary>
        /// Unlocks repository
        /// </summary>
        /// <param name="id">The Id of repository</param>
        private async Task ActivateRepositoryAsync(string id)
        {
            // The mode is copied from the repository only if activation succeeds. On failure the
            // previous mode stays. The callers in ProcessConfiguration overwrite it with
            // UserLocked right afterwards.
            if (await _repository.SetActiveRepositoryAsync(id).ConfigureAwait(false))
            {
                _appSettings.ApplicationMode =
                    (await _repository.GetActiveRepository().ConfigureAwait(false)).ApplicationMode;
            }
        }
    
        /// <summary>
        /// Processes application configuration
        /// </summary>
        public async Task ProcessConfiguration()
        {
            try
            {
                // The checks below run in a fixed order, and the first match returns. A locked app
                // stays locked unless no secure-mode password exists, in which case it falls back
                // to Initialization.
                if (_appSettings.ApplicationMode == ApplicationMode.UserLocked)
                {
                    if (!await IsSecureModePasswordSet().ConfigureAwait(false))
                    {
                        _appSettings.ApplicationMode = ApplicationMode.Initialization;
                    }
                    return;
                }
    
                // While waiting for a one-time password, nothing is done, so no reconnect or
                // unlock can start mid-wait.
                if (_appSettings.ApplicationMode == ApplicationMode.WaitForOtp)
                {
                    return;
                }
    
                if (_appSettings.ApplicationMode == ApplicationMode.NewOtp)
                {
                    _logger.Info("New one time password received");
                    // Old error messages are cleared before the unlock, so only errors from this
                    // new attempt stay visible.
                    await _errorProcessingManager.ClearAllProcessingMessages().ConfigureAwait(false);
                    await UnlockConfiguration().ConfigureAwait(false);
                    return;
                }
    
                // validates connected repository
                if (ConnectedSecretServer != null)
                {                
                    // Redirect user to unlock configuration if repository is locked
                    if ((await _repository.GetActiveRepository().ConfigureAwait(false)).Locked)
                    {
                        _logger.Info("Unlocking");
                        // A connected but locked repository is re-activated and then forced to
                        // UserLocked, so the mode copied inside ActivateRepositoryAsync does not
                        // survive.
                        await ActivateRepositoryAsync(_repository.ActiveRepositoryId).ConfigureAwait(false);
                        _appSettings.ApplicationMode = ApplicationMode.UserLocked;
                        return;
                    }
                    _logger.Info("Reconnecting to saved repository");
                    // Passing false means stored credentials are used without a login prompt.
                    await ReconnectExistingRepository(false).ConfigureAwait(false);
                    return;
                }
    
                // Redirect user to unlock configuration if there is active repository
                if (!string.IsNullOrEmpty(_repository.RepositorySettings.ActiveRepositoryId))
                {
                    // Reached only with no connected server but with an active repository id saved
                    // in settings. When the id is null or empty too, the method ends without
                    // changing anything.
                    _logger.Info("New connection. Unlocking");
                    await ActivateRepositoryAsync(_repository.ActiveRepositoryId).ConfigureAwait(false);
                    _appSettings.ApplicationMode = ApplicationMode.UserLocked;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the branches above is passed to ProcessException with its default
                // arguments, unlike UnlockConfiguration, which passes false.
                await _errorProcessingManager.ProcessException(ex).ConfigureAwait(false);
            }
        }
    
        /// <summary>
        /// Unlocks configuration page
        /// </summary>
        public async Task UnlockConfiguration()
        {
            // A locked app (a --locked start, or a login closed without the password) opens its
            // storage now as the start does: an encrypted one asks for its master password.
            if (_appSettings.IsAppInLockedMode)
            {
                // The mode is reset to UnknownMode before SetInitialConfiguration runs, and the
                // method returns without trying to unlock the repository.
                _appSettings.ApplicationMode = ApplicationMode.UnknownMode;
                await SetInitialConfiguration(false).ConfigureAwait(false);
                return;
            }

            try
            {
                // When UnlockRepository returns false, neither settings nor mode change, and no
                // error is reported.
                if (await _repository.UnlockRepository(_repository.ActiveRepositoryId).ConfigureAwait(false))
                {
                    // Settings are reloaded before the mode is read from the active repository, so
                    // the repository's own mode is what remains after LoadUserSettings.
                    await LoadUserSettings().ConfigureAwait(false);
                    _appSettings.ApplicationMode =
                        (await _repository.GetActiveRepository().ConfigureAwait(false)).ApplicationMode;
                }
            }
            catch (Exception exception)
            {
                // Any unlock failure leaves the app in UserLocked before the error is reported.
                _appSettings.ApplicationMode = ApplicationMode.UserLocked;
                // Certificate rule failures are shown to the user in a popup. Other failures are
                // processed with false as the second argument.
                if (exception is SecretServerCertificateRuleException)
                {
                    await _errorProcessingManager.ProcessExceptionWithPopup(exception).ConfigureAwait(false);
                }
                else
                {
                    await _errorProcessingManager.ProcessException(exception, false).ConfigureAwait(false);
                }
            }
        }
    
        /// <summary>
        /// Checks database connection
        /// </summary>
        /// <param name="tryOtpIfExpired">Tries OTP</param>
        /// <param name="redirectIfNoDatabasesSet">Redirect if no databases set</param>
        private async Task CheckDatabaseConnection(bool tryOtpIfExpired = false,
            bool redirectIfNoDatabasesSet = false)
        {
            // Each check below ends the method when it matches, so only one redirect happens per
            // call.
            try
            {
                // An existing Secret Server connection needs no redirect.
                if (ConnectedSecretServer != null)
                {
                    return;
                }
    
                // These modes are already waiting on the user, so a redirect here would replace
                // the dialog they wait in.
                if (_appSettings.ApplicationMode == ApplicationMode.UsingOtp
                    || _appSettings.ApplicationMode == ApplicationMode.UserLocked
                    || _appSettings.ApplicationMode == ApplicationMode.WaitForUnlockLocalStorage
                    || _appSettings.ApplicationMode == ApplicationMode.WaitForSelection)
                {
                    return;
                }
                
                // redirect to configuration start page if no repositories set
                if ((_appSettings.ApplicationMode == ApplicationMode.NoRepositoriesConfigured ||
                    _appSettings.ApplicationMode == ApplicationMode.LocationNotSelected) && redirectIfNoDatabasesSet)
                {
                    // The navigation task is not awaited, so the method returns as soon as
                    // navigation is requested.
                    _navigationService.Navigate<ConfigurationRepositoryTypeViewModel>();
                    return;
                }
    
                // This mode loads its configuration from local storage, so no redirect or lock is
                // applied.
                if (_appSettings.ApplicationMode == ApplicationMode.LoadConfigurationFromLocalStorage)
                {
                    return;
                }
    
                // The && short-circuits, so IsLocalStorageSet is awaited only when no location is
                // known. Both being absent locks the app and reopens the mode selection dialog.
                if (LocalStorageLocation == null && !await IsLocalStorageSet().ConfigureAwait(false))
                {
                    _appSettings.ApplicationMode = ApplicationMode.UserLocked;
                    _navigationService.Navigate<ConfigurationRepositoryTypeViewModel>();
                    _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
                    return;
                }
    
                // A caller that allows one-time passwords gets the NewOtp mode and the Secret
                // Server connect dialog instead of a locked app.
                if (tryOtpIfExpired)
                {
                    _logger.Info("Getting a new one time password");
                    _appSettings.ApplicationMode = ApplicationMode.NewOtp;
                    _navigationService.Navigate<ConfigurationRepositorySettingsSecretServerViewModel>();
                    _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
                    return;
                }
    
                // Fallback path: the app is locked and every database disabled before the mode
                // selection dialog opens.
                _logger.Info("Unlocking configurations");
                _appSettings.ApplicationMode = ApplicationMode.UserLocked;
                await _repository.DisableAllDatabases().ConfigureAwait(false);
                _navigationService.Navigate<ConfigurationRepositoryTypeViewModel>();
                _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
            }
            catch (Exception ex)
            {
                // Errors here are absorbed, so callers such as EnableEncryptedMode continue after
                // a failed check.
                await _errorProcessingManager.ProcessException(ex).ConfigureAwait(false);
            }
        }
    
        /// <summary>
        /// Enables encrypted mode within settings
        /// </summary>
        public async Task EnableEncryptedMode()
        {
            try
            {
                // When local storage is set, the location is saved in user settings with
                // StoreLocalOnly set to true. The settings are saved before the secrets file is
                // updated.
                if ((await IsLocalStorageSet().ConfigureAwait(false)))
                {
                    _userSettingsProvider.UserSettings.LocalStorageLocation = LocalStorageLocation;
                    _userSettingsProvider.UserSettings.StoreLocalOnly = true;
                    await _userSettingsProvider.SaveUserSettings(_userSettingsProvider.UserSettings).ConfigureAwait(false);
                    await _exportImportLocalStorage.UpdateSecretsFile().ConfigureAwait(false);
                }
    
                _logger.Info("Enabling secure mode");
                // Secure mode is enabled before the pending-change scan and the connection check.
                await EnableSecureMode();
                // pendingChanges is true if at least one repository in the collection has
                // RequireCommit set.
                var pendingChanges =
                    (await _repository.GetRepositorySettingsCollection().ConfigureAwait(false)).Repositories.Any(
                        x => x.RequireCommit);
                // The redirect flag makes the no-repository modes open the mode selection dialog.
                await CheckDatabaseConnection(redirectIfNoDatabasesSet: true).ConfigureAwait(false);
                // Nothing further is needed when all three hold: no server connection, no
                // uncommitted repository changes, and a non-shared storage location.
                if (ConnectedSecretServer == null && !pendingChanges && !LocalStorageLocation.IsSharedLocation())
                {
                    return;
                }
    
                // A null or empty active repository id sends the user to the mode selection
                // dialog.
                if (string.IsNullOrEmpty(_repository.RepositorySettings.ActiveRepositoryId))
                {
                    _navigationService.Navigate<ConfigurationRepositoryTypeViewModel>();
                    return;
                }
    
                // Redirect to unlocked screen if repository already unlocked
                if (!(await _repository.GetActiveRepository().ConfigureAwait(false)).Locked)
                {
                    if (ConnectedSecretServer != null)
                    {
                        // The active repository is captured before disconnecting, so the finally
                        // block below can re-activate it.
                        var selectedRepository = _repository.ActiveRepository;
                        await DisconnectFromServer().ConfigureAwait(false);
    
                        // A null result throws MissingMemberException, which the outer catch
                        // passes to ProcessException.
                        if (CheckConnectionEncryptionRequired() ??throw new MissingMemberException("CheckConnectionEncryptionRequired was null"))
                        {
                            try
                            {
                                // Connect is awaited first, and its result is passed to
                                // ShowConfigurationPage.
                                await ShowConfigurationPage(await Connect()).ConfigureAwait(false);
    
                                // Only non-local repository types raise the secrets change
                                // message. A Local repository type publishes nothing.
                                if (selectedRepository.RepositoryType != SecretRepositoryType.Local)
                                {
                                    _mvxMessenger.Publish(
                                        new KeyediSecretsChangeMessage(this,
                                            selectedRepository.RepositoryType));
                                }
                                // ConfigurationPageViewModel and
                                // ConfigurationRepositorySettingsViewModel alias the same dialog
                                // type, so this branch and the locked branch below open the same
                                // dialog.
                                _navigationService.Navigate<ConfigurationPageViewModel>();
    
                                // Clear any error processing
                                await _errorProcessingManager.ClearAllProcessingMessages().ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                // Failures in the reconnect are reported here, and the finally
                                // block below still runs.
                                await _errorProcessingManager.ProcessException(ex);
                            }
                            finally
                            {
                                // Runs on success and on failure, so the repository active before
                                // the disconnect is made active again.
                                await _repository.SetActiveRepositoryAsync(selectedRepository.DatabaseId).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // When encryption is not required, the ordinary unlock path runs.
                            await UnlockConfiguration().ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // An unlocked repository with no server connection goes straight to the
                        // configuration page.
                        _navigationService.Navigate<ConfigurationPageViewModel>();
                    }
                }
                else
                {
                    // Redirected to unlock repository if repository WAS unlocked, but now locked
                    _navigationService.Navigate<ConfigurationRepositorySettingsViewModel>();
                }
                
            }
            catch (Exception ex)
            {
                await _errorProcessingManager.ProcessException(ex).ConfigureAwait(false);
            }
        }
    
        /// <summary>
        /// Disables encrypted mode within settings
        /// </summary>
        public async Task DisableEncryptedMode()
        {
            try
            {
                // Secure mode is disabled before the restriction message is published, so
                // listeners see the new state, and the login dialog opens last.
                _logger.Info("Disabling secure mode");
                await DisableSecureMode();
                _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
                _navigationService.Navigate<ConfigurationUnlockViewModel>();
            }
            catch (Exception ex)
            {
                await _errorProcessingManager.ProcessException(ex).ConfigureAwait(false);
            }
        }
    
        /// <summary>
        /// Selects application mode
        /// </summary>
        public async Task SelectApplicationMode()
        {
            try
            {
                // Same repository step as the end of LoadUserSettings, but failures are reported
                // instead of thrown.
                await SetRepository(_repository.ActiveRepository).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await _errorProcessingManager.ProcessException(ex).ConfigureAwait(false);
            }
        }
    
        /// <summary>
        /// Selects application data location in storage
        /// </summary>
        public async Task SelectUserDataLocation()
        {
            try
            {
                _logger.Info("Showing select storage location page");
                // The restriction change is published after navigation is requested, so the new
                // page receives it.
                // The select-storage-location page is the data-location dialog, whose choice
                // UpdateApplicationMode carries out.
                var selectingLocation = UpdateApplicationMode();
                // UpdateApplicationMode's task is started before the publish and awaited after it.
                // Any exception it throws reaches the catch below at that await.
                _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
                await selectingLocation.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await _errorProcessingManager.ProcessException(ex).ConfigureAwait(false);
            }
        }
    
        /// <summary>
        /// Returns true if the URL has already been approved by the user
        /// </summary>
        /// <param name="settingsUrl">Settings URL</param>
        /// <param name="displayDialogIfNotAgreed">Displays the URL approval dialog</param>
        private async Task<bool> CheckIfUrlIsApproved(string settingsUrl,
            bool displayDialogIfNotAgreed = true)
        {
            // RunValidation fills _validationResults, which is keyed by the enum's description
            // string, and the host-name entry is read back on the next line.
            RunValidation(ValidationLevel.ConnectionHostName, settingsUrl);
            var saleableLevelValidation =
                _validationResults[ValidationLevel.ConnectionHostName.GetEnumDescription()];
    
            // The stored-approval lookup is tried when encrypted mode is off, or when the
            // host-name validation left a non-null result.
            if (!EncryptedModeEnabled || saleableLevelValidation != null)
            {                 
                UserSettings userUrlApprovalInfo;
                userUrlApprovalInfo = await LoadUserSettingsSecureAsync()
                    .ConfigureAwait(false);
    
                // A null result throws MissingMemberException. This method does not catch it, so
                // it reaches the caller.
                if (CheckConnectionEncryptionRequired() ?? throw new MissingMemberException("CheckConnectionEncryptionRequired was null"))
                {
                    var settingsUrlDomain = RepositoryUtilities.GetUrlDomain(settingsUrl);                 
    
                    // Determine if attempted host url is cached by distinguishing it by settingsUrlDomain
                    if (_secretServerUrlApprovalManager.ContainsUrlDomain(settingsUrlDomain))
                    {
                        return true;
                    }
                }
            }
    
    
            // With displayDialogIfNotAgreed false, every URL not matched above returns false.
            // Otherwise the approval dialog's answer is returned.
            var result = false;
            // If not, show domain url approval dialog
            if (displayDialogIfNotAgreed)
            {
                result = await _secretServerUrlApprovalManager.ProcessSecretServerUrlApproval(settingsUrl)
                    .ConfigureAwait(false);
            }
    
            return result;
        }
    
        /// <summary>
        /// Configures and initiates connection to database(s).
        /// </summary>
        /// <param name="id">The Id of the Database that should be connected to</param>
        /// <param name="forceLoginPromptOnAuthentication">False - credentials from config will be used; True - If credentials are invalid user will be prompted</param>
        private async Task<bool> UpdateAppSettingsAndConnectToDb(string id, bool forceLoginPromptOnAuthentication = false)
        {
            // set database inmemory for connecting
            var result = await _repository.SetActiveRepositoryAsync(id).ConfigureAwait(false);
    
            // When activation fails, the method returns false before any wait state is entered or
            // any connection is attempted.
            if (!result)
            {
                return false;
            }
    
            // The returned token is passed to RestoreAppState in the finally block, so the wait
            // state ends even if Connect throws.
            var waitState = await _appWaitStateManager.ActivateAppWaitState().ConfigureAwait(false);
    
            // The repository is read before connecting, and its ApplicationMode is applied after
            // the disconnect below.
            var activeRepo = await _repository.GetActiveRepository().ConfigureAwait(false);
    
            // connect on async thread
            try
            {
                // This first Connect runs on a thread-pool thread with
                // failOnDatabaseConnectionIssue set to true. Its exceptions leave this method
                // after the wait state is restored.
                await Task.Run(async () => await Connect(forceLoginPromptOnAuthentication, failOnDatabaseConnectionIssue:true))
                    .ConfigureAwait(false);
            }
            finally
            {
                await _appWaitStateManager.RestoreAppState(waitState).ConfigureAwait(false);
            }
    
            if (CheckConnectionEncryptionRequired() ?? throw new MissingMemberException("CheckConnectionEncryptionRequired was null"))
            {
                // The approved fingerprint is saved only when encryption is required for the
                // connection.
                // The approved TLS errors of the server are saved where the user approves them
                // (TlsValidatonManager -> ITlsValidationBypassProvider.RememberBypassedErrors).
            }
    
            // Disconnecting due to "Is Unlocked" logic
            await DisconnectFromServer().ConfigureAwait(false);
            // The mode comes from the repository snapshot taken before connecting, not from any
            // mode set during Connect.
            _appSettings.ApplicationMode = activeRepo.ApplicationMode;
            await ShowConnectionPage();
            // For an empty connection, the user sees a warning with a continue button. The
            // callback does nothing, and the connection page is overridden only if the user
            // chooses to proceed.
            if (IsConnectionEmpty)
            {
                var proceed =
                    await ShowQuestionDialog(
                        Strings.Get(nameof(Strings.ConfigurationSecretServerConnectionWarning)),
                        x => { }, Strings.Get(Strings.ContinueButton)).ConfigureAwait(false);
                if (proceed)
                {
                    await OverrideConnectionPage().ConfigureAwait(false);
                }
            }
            // A second Connect runs with the default failOnDatabaseConnectionIssue value after the
            // page step.
            await Connect(forceLoginPromptOnAuthentication).ConfigureAwait(false);
    
            // check if everything saved to/retrieved from db
            return ConnectedSecretServer != null;
        }
    
        /// <summary>
        /// Reconnects to previously saved repository
        /// </summary>
        /// <param name="forceLoginPromptOnAuthentication">False - credentials from config will be used; True - If credentials are invalid user will be prompted</param>
        public async Task ReconnectExistingRepository(bool forceLoginPromptOnAuthentication)
        {
            // The dispatch below uses the repository's stored mode, not the current _appSettings
            // mode.
            var repositorySettings = await _repository.GetActiveRepository().ConfigureAwait(false);
    
            // unlock configuration
            if (repositorySettings.Locked)
            {
                // redirect to configuration unlock screen 
                await UnlockConfiguration();
                // Whatever mode UnlockConfiguration left, the app ends this call in UserLocked.
                _appSettings.ApplicationMode = ApplicationMode.UserLocked;
                return;
            }
    
            if (ConnectedSecretServer != null)
            {
                _logger.Info("Disconnecting from previously connected repository");
                // Any earlier connection is closed first, so the paths below start without a
                // connected server.
                await DisconnectFromServer().ConfigureAwait(false);
            }
    
            // A cloud location whose repository is not held in local storage opens the repository
            // settings dialog in UserLocked instead of connecting.
            if (await CheckIfStorageLocationIsCloud(
                    LocalStorageLocation).ConfigureAwait(false))
            {
                if (!await _repository.CheckIfStorageLocalStorage(repositorySettings.DatabaseId).ConfigureAwait(false))
                {
                    _appSettings.ApplicationMode = ApplicationMode.UserLocked;
                    _logger.Info("Cloud repository selected. Opening configuration");
                    await _navigationService.Navigate<ConfigurationRepositorySettingsViewModel>().ConfigureAwait(false);
                    return;
                }
            }

            switch (repositorySettings.ApplicationMode)
            {
                // The UserLocked, UsingOtp and Initialization cases navigate and then publish the
                // restriction message. The ExternalStorage, SecretServerOffline and
                // LoadConfigurationFromLocalStorage cases publish nothing here.
                case ApplicationMode.UserLocked:
                    _logger.Info("Application is locked");
                    await _navigationService.Navigate<ConfigurationUnlockViewModel>().ConfigureAwait(false);
                    _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
                    break;
                case ApplicationMode.UsingOtp:
                    _logger.Info("Application using OTP");
                    await _navigationService.Navigate<ConfigurationRepositorySettingsSecretServerViewModel>().ConfigureAwait(false);
                    _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
                    break;
                case ApplicationMode.Initialization:
                    await _navigationService.Navigate<ConfigurationRepositoryTypeViewModel>().ConfigureAwait(false);
                    _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
                    break;
                case ApplicationMode.ExternalStorage:
                    await TryToConnectAndPreserveAbortOnFail(forceLoginPromptOnAuthentication).ConfigureAwait(false);
                    break;
                case ApplicationMode.SecretServerOffline:
                    // For an offline server, the login prompt is always forced with true, whatever
                    // the caller passed.
                    await UpdateAppSettingsAndConnectToDb(_repository.ActiveRepositoryId, true).ConfigureAwait(false);
                    break;
                case ApplicationMode.LoadConfigurationFromLocalStorage:
                    _logger.Info("Loading configuration from location storage");
                    await _navigationService.Navigate<ConfigurationRepositorySettingsViewModel>().ConfigureAwait(false);
                    break;
                default:
                    // When connecting returns false, nothing is navigated and no message is
                    // published.
                    if (await UpdateAppSettingsAndConnectToDb(_repository.ActiveRepositoryId, forceLoginPromptOnAuthentication).ConfigureAwait(false))
                    {
                        // If feature flag is enabled skip login after reconnect
                        var settings = await LoadUserSettingsSecureAsync().ConfigureAwait(false);
                        
                        // This user setting chooses between opening the settings dialog straight
                        // away and locking the app behind the login dialog.
                        if (settings.NavigateToUnlockedScreenAfterReconnect)
                        {
                            _logger.Info("Unlocked application");
                            await _navigationService.Navigate<ConfigurationRepositorySettingsViewModel>()
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            _logger.Info("Locked application");
                            _appSettings.ApplicationMode = ApplicationMode.UserLocked;
                            await _navigationService.Navigate<ConfigurationUnlockViewModel>()
                                .ConfigureAwait(false);
                        }
    
                        _mvxMessenger.Publish(new RestrictionsToConfigurationChangedMessage(this));
                    }
                    break;
            }
        }
    
        /// <summary>
        /// Connects the active repository and opens the repository settings dialog on success. On a
        /// false result, it falls back to SetRepository for the same repository. Certificate rule
        /// failures show a popup and then take the same fallback. Other exceptions are reported as
        /// non-fatal, and no fallback runs.
        /// </summary>
        private async Task TryToConnectAndPreserveAbortOnFail(bool forceLoginPromptOnAuthentication = false)
        {
            try
            {
                _logger.Info("Preserved connecting to repository");
                if (await UpdateAppSettingsAndConnectToDb(_repository.ActiveRepositoryId, forceLoginPromptOnAuthentication).ConfigureAwait(false))
                {
                    await _navigationService.Navigate<ConfigurationRepositorySettingsViewModel>();
                }
                else
                {
                    // A false result means activation failed or no server ended up connected, so
                    // the repository is set up again without a connection.
                    await SetRepository(_repository.ActiveRepository).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                if (ex is SecretServerCertificateRuleException)
                {
                    await _errorProcessingManager.ProcessExceptionWithPopup(ex).ConfigureAwait(false);
                    await SetRepository(_repository.ActiveRepository).ConfigureAwait(false);
                }
                else
                {
                    // For non-certificate errors, SetRepository is not called, so the app remains
                    // in whatever mode the failed attempt left.
                    await _errorProcessingManager.ProcessException(ex, fatalForApp: false).ConfigureAwait(false);
                }
            }
        }
    }
}
