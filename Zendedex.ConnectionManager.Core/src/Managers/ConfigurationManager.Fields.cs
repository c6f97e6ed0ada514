/*
 * Gives ConfigurationManager alternative names for the dependencies it holds. Each member here is
 * a read-only, expression-bodied property that returns one backing field, or the instance itself,
 * every time it is read. Nothing is stored, so an alias always sees the field's current value.
 * Aliases of the same type share one field, so calls through any of those names act on the same
 * logger, messenger, settings, storage or wait-state object.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Core.ProtocolHandler;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// The configuration manager's pieces name its fields in their own
    /// ways; each name is pointed here at the field the class holds.
    /// </summary>
    internal partial class ConfigurationManager
    {
        // readable pieces
        private IMvxLog Log => _logger;
        /// <summary>
        /// Log and _log both return _logger, so messages written through either name reach the same
        /// logger.
        /// </summary>
        private IMvxLog _log => _logger;
        private ISecretRepositoriesProvider RepositoryManager => _repository;
        private ISecretRepositoriesProvider _secretRepositoriesProvider => _repository;
        private ISecretRepositoriesProvider _repositoryManager => _repository;
        /// <summary>
        /// RepositoryManager, _secretRepositoriesProvider, _repositoryManager and
        /// _userStorageManager all return _repository, so a call through any of them reaches one
        /// provider.
        /// </summary>
        private ISecretRepositoriesProvider _userStorageManager => _repository;
        private IMvxNavigationService MvxNavigation => _navigationService;
        private IMvxNavigationService mvxNavigation => _navigationService;
        /// <summary>
        /// _dialogManager is typed as the navigation service and returns _navigationService, so
        /// anything shown through it goes through that service.
        /// </summary>
        private IMvxNavigationService _dialogManager => _navigationService;
        private IMvxMessenger MessengerHub => _mvxMessenger;
        private IMvxMessenger Messenger => _mvxMessenger;
        private IMvxMessenger _messenger => _mvxMessenger;
        private IMvxMessenger messageService => _mvxMessenger;
        private IErrorProcessingManager DialogManager => _errorProcessingManager;
        /// <summary>
        /// _customNavigationService is typed as IErrorProcessingManager and returns
        /// _errorProcessingManager; the name does not change what it reaches.
        /// </summary>
        private IErrorProcessingManager _customNavigationService => _errorProcessingManager;
        private IErrorProcessingManager _dialogExceptionHandler => _errorProcessingManager;
        private IErrorProcessingManager _errorHandler => _errorProcessingManager;
        private IErrorProcessingManager notificationManager => _errorProcessingManager;
        private ILocalization _errorMessageService => _localization;
        private ILocalization errorMessageProvider => _localization;
        private ISecretServerConnectionManager ConnectionManager => _secretServerConnectionManager;
        private ISecretServerConnectionManager _connectionManager => _secretServerConnectionManager;
        private ISecretServerConnectAssistance SecretServerManager => _secretServerConnectAssistance;
        private ISecretServerConnectAssistance _ssManager => _secretServerConnectAssistance;
        private ILocalStorageFacade _userSettingsManager => _localStorage;
        private IValidation _validation => _validationService;
        /// <summary>
        /// Five names for the app settings. Reads and writes through any of them act on the single
        /// _appSettings object.
        /// </summary>
        private IAppSettings _applicationSettings => _appSettings;
        private IAppSettings _appService => _appSettings;
        private IAppSettings _connectionsAppState => _appSettings;
        private IAppSettings _originalConfigSettings => _appSettings;
        private IAppSettings application => _appSettings;
        /// <summary>
        /// _waitStateName, WaitStateFactory and _openingConfigMessage are the one wait-state
        /// manager, as are waitStateService, _AppContext and ExportToCsvText further down.
        /// </summary>
        private IAppWaitStateManager _waitStateName => _appWaitStateManager;
        private IAppWaitStateManager WaitStateFactory => _appWaitStateManager;
        private IAppWaitStateManager _openingConfigMessage => _appWaitStateManager;
        private ILocalStorageFacade _localstorageManager => _localStorage;
        private ILocalStorageFacade _localStorageService => _localStorage;
        /// <summary>
        /// _repositoryFileManager and _localVaultFileService both return the one-time launch
        /// options manager.
        /// </summary>
        private IOneTimeLaunchOptionsManager _repositoryFileManager => _oneTimeLaunchOptionsManager;
        private IOneTimeLaunchOptionsManager _localVaultFileService => _oneTimeLaunchOptionsManager;
        private IAppWaitStateManager waitStateService => _appWaitStateManager;
        private IAppWaitStateManager _AppContext => _appWaitStateManager;
        /// <summary>
        /// Returns the instance itself, so calls through _applicationManager run on this same
        /// ConfigurationManager.
        /// </summary>
        private ConfigurationManager _applicationManager => this;
        private string[] CompatabilityFiles => AllSettingsFiles;
        // The stores kept in the data folder, unloaded when the folder changes so they are read
        // again from the new one.
        private IPublicKeyFingerprintStorageManager _externalToolService => _publicKeyFingerprintStorageManager;
        /// <summary>
        /// _externalStorageFactory returns the TLS validation bypass provider and
        /// _secretServerFactory returns the URL approval manager. Neither builds a new object.
        /// </summary>
        private ITlsValidationBypassProvider _externalStorageFactory => _tlsValidationBypassProvider;
        private ISecretServerUrlApprovalManager _secretServerFactory => _secretServerUrlApprovalManager;
        // the encrypted-mode piece taken from the left-out StorageRetrieval
        private IMvxNavigationService NavigationService => _navigationService;
        private IAppSettings ApplicationConfigurationService => _appSettings;
        private IExportImportLocalStorage LocalStorageService => _exportImportLocalStorage;
        private ILocalStorageFacade SecurityService => _localStorage;
        private IErrorProcessingManager GlobalAlertService => _errorProcessingManager;
        private IAppWaitStateManager ExportToCsvText => _appWaitStateManager;
    }
}
