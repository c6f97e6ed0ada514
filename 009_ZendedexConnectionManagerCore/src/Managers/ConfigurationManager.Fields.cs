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
    /// The configuration manager's pieces (and its obfuscated copy) name its fields in their own
    /// ways; each name is pointed here at the field the class holds.
    /// </summary>
    internal partial class ConfigurationManager
    {
        // obfuscated copy (UnlockRepository)
        private IMvxMessenger cf7665ecab0560a3022c5bb5d76f39807 => _mvxMessenger;
        private IMvxNavigationService c91e7f6ca24cad2802fc679812b1387dc => _navigationService;
        private ISecretRepositoriesProvider c27062a40e871cdab7625cc3f257e89d2 => _repository;
        private IAppSettings c5cdb7fa0f6b8d3229f6ff59fa5722eb0 => _appSettings;
        private IMvxLog c183d22a8c6c2519ddb4f1c55898bcafb => _logger;
        private IErrorProcessingManager ce087cbadeab0dea6d5b6ae6755ef2c1b => _errorProcessingManager;
        private ISecretServerConnectionManager c25eb0b36476d6a056ca5206a93584f22 => _secretServerConnectionManager;
        private IUserSettingsProvider cd13271796998e2303b71be614b99d63d => _userSettingsProvider;
        private ILocalStorageFacade c97467407f4b43ba0834c2fb54cc7b637 => _localStorage;
        private IAppWaitStateManager c7f30fd9d77b61e0dd1fdd925e3e2c459 => _appWaitStateManager;

        // readable pieces
        private IMvxLog Log => _logger;
        private IMvxLog _log => _logger;
        private ISecretRepositoriesProvider RepositoryManager => _repository;
        private ISecretRepositoriesProvider _secretRepositoriesProvider => _repository;
        private ISecretRepositoriesProvider _repositoryManager => _repository;
        private ISecretRepositoriesProvider _userStorageManager => _repository;
        private IMvxNavigationService MvxNavigation => _navigationService;
        private IMvxNavigationService mvxNavigation => _navigationService;
        private IMvxNavigationService _dialogManager => _navigationService;
        private IMvxMessenger MessengerHub => _mvxMessenger;
        private IMvxMessenger Messenger => _mvxMessenger;
        private IMvxMessenger _messenger => _mvxMessenger;
        private IMvxMessenger messageService => _mvxMessenger;
        private IErrorProcessingManager DialogManager => _errorProcessingManager;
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
        private IAppSettings _applicationSettings => _appSettings;
        private IAppSettings _appService => _appSettings;
        private IAppSettings _connectionsAppState => _appSettings;
        private IAppSettings _originalConfigSettings => _appSettings;
        private IAppSettings application => _appSettings;
        private IAppWaitStateManager _waitStateName => _appWaitStateManager;
        private IAppWaitStateManager WaitStateFactory => _appWaitStateManager;
        private IAppWaitStateManager _openingConfigMessage => _appWaitStateManager;
        private ILocalStorageFacade _localstorageManager => _localStorage;
        private ILocalStorageFacade _localStorageService => _localStorage;
        private IOneTimeLaunchOptionsManager _repositoryFileManager => _oneTimeLaunchOptionsManager;
        private IOneTimeLaunchOptionsManager _localVaultFileService => _oneTimeLaunchOptionsManager;
        private IAppWaitStateManager waitStateService => _appWaitStateManager;
        private IAppWaitStateManager _AppContext => _appWaitStateManager;
        private ConfigurationManager _applicationManager => this;
        private string[] CompatabilityFiles => AllSettingsFiles;
        // The stores kept in the data folder, unloaded when the folder changes so they are read
        // again from the new one.
        private IPublicKeyFingerprintStorageManager _externalToolService => _publicKeyFingerprintStorageManager;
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
