/*
 * The session manager's dependencies and session store are given many alternative names, each a
 * read-only property returning one backing field; this part also declares the manager's semaphores
 * and its settings flag. Every alias reads its field on each access. All names for a field
 * therefore see the same object, and a new value in the field shows through every one of them. The
 * aliases hold no state of their own and need no call order.
 */
using System.Collections.Concurrent;
using System.Threading;
using Autofac;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Interfaces.RecentSecrets;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// The session manager's pieces name its fields in their own ways; each name
    /// is pointed here at the field the class holds. The locks the pieces take are their own.
    /// </summary>
    public partial class SessionManager
    {
        // readable pieces
        private ConcurrentDictionary<string, ISessionViewModel> sessions => _sessions;
        /// <summary>
        /// These names, and those around them typed the same way, return the one string-keyed
        /// session dictionary. An entry added or removed through any of them is seen through all of
        /// them.
        /// </summary>
        private ConcurrentDictionary<string, ISessionViewModel> _sessionViewModels => _sessions;
        private ConcurrentDictionary<string, ISessionViewModel> _activeSessionViewModels => _sessions;
        private ConcurrentDictionary<string, ISessionViewModel> ActiveSessions => _sessions;
        private IMvxLog Logger => _log;
        private IMvxLog _logger => _log;
        private IMvxLog logger => _log;
        private IMvxNavigationService _mvxNavigationService => _navigationService;
        private IMvxNavigationService navigationService => _navigationService;
        private IMvxMessenger _mvxMessenger => _messenger;
        private IMvxMessenger messenger => _messenger;
        private IMvxMessenger Messenger => _messenger;
        private IMvxViewModelLoader _mvxViewModelLoader => _viewModelLoader;
        private IMvxViewModelLoader ViewModelLoader => _viewModelLoader;
        private IAppWaitStateManager appStateManager => _appWaitStateManager;
        private IAppWaitStateManager _appState => _appWaitStateManager;
        private IAppWaitStateManager _waitStateService => _appWaitStateManager;
        private IErrorProcessingManager DialogService => _errorProcessingManager;
        private IErrorProcessingManager appNotificationService => _errorProcessingManager;
        /// <summary>
        /// Several names here do not describe what they return. Each returns exactly the field
        /// after its arrow, and its declared type is the one to go by.
        /// </summary>
        private IMvxViewModelLoader _mvxCurrentRequest => _viewModelLoader;
        private IMvxViewModelLoader MvxViewModelLoader => _viewModelLoader;
        private IMvxNavigationService MvxNavigationService => _navigationService;
        private IMvxNavigationService _viewDispatcher => _navigationService;
        private IAppWaitStateManager _stageUiThread => _appWaitStateManager;
        private ConcurrentDictionary<string, ISessionViewModel> _secretServerSessions => _sessions;
        /// <summary>
        /// This is the only alias of _repos. Adapters found through it are the ones stored in that
        /// dictionary.
        /// </summary>
        private ConcurrentDictionary<string, ISecretRepositoryAdapter> AdapterMap => _repos;
        private ISecretSessionManager _secretMapper => _secretSessionManager;
        private ISecretSessionManager sessionFactory => _secretSessionManager;
        private ISecretSessionManager _sessionManagerServiceFactory => _secretSessionManager;
        private ISecretSessionManager _connectionDataManager => _secretSessionManager;
        private ISecretServerSecretManager _secretServerService => _secretServerSecretManager;
        private ISecretRepositoriesProvider _loginService => _secretRepositoriesProvider;
        private ILocalRepositoryContentManager _credentialManager => _localSecretManager;
        private IRecentSecretProvider _recentSecretManager => _recentSecretProvider;
        private IRecentSecretProvider UserInteractionHandling => _recentSecretProvider;
        private IConfigurationManager _protocolHandlerConfigurationManager => _configurationManager;
        private IAppSettings _platformService => _appSettings;
        /// <summary>
        /// This is an alias of _throttlingSemaphore. Its initial count and maximum are set where
        /// that field is created, not here.
        /// </summary>
        private SemaphoreSlim _concurrentBulkOpens => _throttlingSemaphore;

        // the left-out piece StoreVariant's names, read by OpenSecretSession
        private ISecretRepositoriesProvider ConnectionSessionStore => _secretRepositoriesProvider;
        private ISecretSessionManager SecretServerProvider => _secretSessionManager;
        private IMvxNavigationService NavigationHandler => _navigationService;

        /// <summary>
        /// Read by the end-of-session handler (SessionMessages). Nothing in this model marks a settings page as
        /// active, so it stays false: the handler raises the wait state and closes the view.
        /// </summary>
        private bool _settingsActive;

        // the user-interaction lock of SessionLifecycle (its name kept from the left-out variant StoreVariant)
        private readonly SemaphoreSlim _sessionSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// _sessionSemaphore starts at 1 but has no maximum. These are created with a maximum of 1,
        /// so a Release without a matching Wait throws SemaphoreFullException instead of letting a
        /// second caller in.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Each is an independent lock that starts free. Holding one does not block code waiting on
        /// another, so where several are taken together, the order in which they are taken matters.
        /// </summary>
        private readonly SemaphoreSlim _secretAuthenticationSemaphoreSlim = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _secretAccessSemaphore = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _bulkOpenNotificationLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim appStateSemaphore = new SemaphoreSlim(1, 1);
    }
}
