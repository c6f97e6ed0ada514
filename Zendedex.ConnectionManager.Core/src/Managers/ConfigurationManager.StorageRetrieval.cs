/*
 * Loads the application's credential storage for ConfigurationManager. The route is chosen either
 * from the EncryptLocalStorage setting or from a master password that the caller supplies. The
 * constructor checks and stores nine services. Each public method then resolves
 * ICredentialStorageManager from the Mvx container at call time, awaits one retrieval call on it,
 * and returns that call's CredentialStorageRetrievalStatus unchanged. Neither method changes any
 * state here, so they can be called in any order and repeated.
 */
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Localization;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dependency;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public sealed partial class ConfigurationManager :
        IConfigurationManager
    {
        #region Fields

        /// <summary>
        /// The services are get-only properties assigned once in the constructor, so none of them
        /// can be replaced after construction.
        /// </summary>
        private IMvxNavigationService NavigationService { get; }
        private ICredentialStorageManager CredentialStorageManager { get; }
        private IStorageIndicatorManager StorageIndicatorManager { get; }

        private ILocalStorageService<ConnectionFile> LocalStorageService { get; }
        private IMvxLog Log { get; }

        private ISecurityService SecurityService { get; }
        private IApplicationSettingsService ApplicationSettingsService { get; }
        private IGlobalAlertService GlobalAlertService { get; }
        /// <summary>
        /// A new binder is built on every access, scoped to this type's name.
        /// </summary>
        private IMvxLanguageBinder TextSource => new MvxLanguageBinder("", GetType().Name);
        /// <summary>
        /// This is the only public dependency. Its EncryptLocalStorage flag decides which retrieval
        /// call GetStorageConfiguration makes.
        /// </summary>
        public IApplicationConfigurationService ApplicationConfigurationService { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Takes the nine services the manager keeps. TextSource is not among them because it is
        /// built on demand each time it is read.
        /// </summary>
        public ConfigurationManager(
               IMvxNavigationService navigationService,
                ICredentialStorageManager credentialStorageManager,
                IStorageIndicatorManager storageIndicatorManager,
                IApplicationConfigurationService applicationConfigurationService,
                IGlobalAlertService globalAlertService,
                ILocalStorageService<ConnectionFile> localStorageService,
                ISecurityService securityService,
                IMvxLog log,
                IApplicationSettingsService applicationSettingsService)
        {
            // Every dependency is required, and a null one fails construction immediately.
            NavigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            CredentialStorageManager = credentialStorageManager ?? throw new ArgumentNullException(nameof(credentialStorageManager));
            StorageIndicatorManager = storageIndicatorManager ?? throw new ArgumentNullException(nameof(storageIndicatorManager));
            ApplicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            GlobalAlertService = globalAlertService ?? throw new ArgumentNullException(nameof(globalAlertService));
            LocalStorageService = localStorageService ?? throw new ArgumentNullException(nameof(localStorageService));
            SecurityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
            Log = log ?? throw new ArgumentNullException(nameof(log));
            ApplicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(paramName: nameof(applicationSettingsService));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Picks the retrieval path from the EncryptLocalStorage setting and returns the status of
        /// the storage load.
        /// </summary>
        public async Task<CredentialStorageRetrievalStatus> GetStorageConfiguration()
        {
            // The storage manager is resolved from the Mvx container here rather than taken from
            // the injected CredentialStorageManager property.
            var storage = Mvx.Resolve<ICredentialStorageManager>();

            // When EncryptLocalStorage is true, the manager calls RetrieveInsecurely; when it is
            // false, it calls RetrieveExisting. Each path writes one Info log entry before making
            // its call.
            if (ApplicationConfigurationService.EncryptLocalStorage)
            {
                Log.Info($"Loading storage from an encrypted location");

                // The status is returned exactly as the storage manager gives it. An exception
                // from the awaited call propagates to the caller.
                return await storage.RetrieveInsecurely();
            }

            Log.Info($"Loading Secret Server configuration from an encrypted location");
            return await storage.RetrieveExisting();
        }

        /// <summary>
        /// Opens existing credential storage with the supplied master password.
        /// </summary>
        public async Task<CredentialStorageRetrievalStatus> GetMasterPasswordStorageConfiguration(string masterPassword)
        {
            // The storage manager is resolved again on each call, as in GetStorageConfiguration.
            // The password is passed on untouched, with no null or empty check here.
            var storage = Mvx.Resolve<ICredentialStorageManager>();
            return await storage.RetrieveExistingWithMasterPassword(masterPassword);
        }

        #endregion
    }
}
