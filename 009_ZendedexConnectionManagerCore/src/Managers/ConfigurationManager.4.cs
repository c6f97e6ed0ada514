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
        public IApplicationConfigurationService ApplicationConfigurationService { get; }

        #endregion

        #region Constructor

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

            if (ApplicationConfigurationService.EncryptLocalStorage)
            {
                Log.Info($"Loading storage from an encrypted location");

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
            var storage = Mvx.Resolve<ICredentialStorageManager>();
            return await storage.RetrieveExistingWithMasterPassword(masterPassword);
        }

        /// <summary>
        /// Runs the enable flow: optional confirmation, storage creation, then the mode change and
        /// a notice. Any declined step stops it with no change.
        /// </summary>
        public async Task TransitionApplicationToEncryptedMode(bool isConfirmed, bool storageExists)
        {
            // Because of the short-circuit, the enable dialog is only shown when the caller has
            // not already confirmed.
            var credentialStorageConfigured = isConfirmed
                || await NavigationService.Navigate<EnableEncryptedModeDialogViewModel, DummyRequest, bool>(null).ConfigureAwait(false);

            if(credentialStorageConfigured)
            {
                // storageExists is handed to the create dialog, which returns whether storage now
                // exists.
                var storageCreated = await NavigationService.Navigate<CreateStorageDialogViewModel, bool, bool>(storageExists).ConfigureAwait(false);
                
                if(storageCreated)
                {
                    // The mode becomes Secure only after storage creation succeeded. A declined or
                    // failed creation leaves it as it was.
                    ApplicationConfigurationService.ApplicationMode = ApplicationMode.Secure;

                    // The message body depends on isConfirmed, so callers that pre-confirm get the
                    // session-changed text.
                    await NavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(
                        isConfirmed ? LocText.EnableEncryptedModeDialogSessionChangedBody : LocText.EnableEncryptedModeDialogNoChangedBody,
                        null, LocText.EnableEncryptedModeDialogTitle, null, LocText.ok, null, null)).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs the exit flow: confirmation, an optional backup export, a reset confirmation, then
        /// the switch to Standalone. Declining at any step leaves the app encrypted.
        /// </summary>
        public async Task ExitApplicationFromEncryptedMode(bool isRequestedByUser = false)
        {
            // isRequestedByUser is passed so the dialog can tell a user request apart from a
            // forced exit.
            var confirmed = await NavigationService.Navigate<DisableEncryptedModeDialogViewModel, DisableEncryptedModeRequest, bool>(new DisableEncryptedModeRequest
            {
                IsRequestedByUser = isRequestedByUser
            });
            
            if (confirmed)
            {
                var backupLocalConnectionsResponse = await NavigationService.Navigate<BackupLocalConnectionsDialogViewModel, DummyRequest, BackupLocalConnectionsResponse>(new DummyRequest());

                // A false Result cancels the exit, and nothing is exported or reset.
                if (backupLocalConnectionsResponse.Result)
                {
                    // Choosing to continue without a backup skips the export and goes straight to
                    // the reset confirmation.
                    if (!backupLocalConnectionsResponse.ContinueWithoutBackup)
                    {
                        try
                        {
                            // The wait state is disposed when the export finishes or throws,
                            // before the catch shows the error.
                            using (var wait = await AppWaitState.CreateWaitState(ExportToCsvText))
                            {
                                var backupFile = backupLocalConnectionsResponse.BackupFile;
                                var transferOptions = new ExportOptions
                                {
                                    ExportPassword = backupLocalConnectionsResponse.IsExportPassword
                                };
                                // Whether the export includes passwords follows the user's choice
                                // in the backup dialog.
                                await LocalStorageService.Export(backupFile, transferOptions: transferOptions);
                            }
                        }
                        catch (Exception error)
                        {
                            await GlobalAlertService.ShowErrorMessageToUser(error.Message);
                            Log.Error(string.Format(LocText.ExitApplicationFromEncryptedModeBackupFileFailed, error));
                            // A failed backup ends the whole exit flow, so storage is never reset
                            // without the backup the user asked for.
                            return;
                        }
                    }

                    var resetResponse = await NavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(LocText.ExitApplicationFromEncryptedModeResetBody,
                     null, LocText.ExitApplicationFromEncryptedModeResetTitle, LocText.ExitApplicationFromEncryptedModeResetConfirmText, LocText.ExitApplicationFromEncryptedModeResetStayText, LocText.PleaseConfirm, null));
                    
                    // The cast of the dialog response decides the reset; when it is false, storage
                    // and application mode are left unchanged.
                    if ((bool)resetResponse)
                    {
                        // Storage is switched before the mode is changed, so if
                        // SwitchToUnencrypted throws, ApplicationMode stays Secure.
                        await SecurityService.SwitchToUnencrypted().ConfigureAwait(false);
                        ApplicationConfigurationService.ApplicationMode = ApplicationMode.Standalone;

                        await NavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(LocText.ExitApplicationFromEncryptedModeSessionResetBody, null, LocText.ExitApplicationFromEncryptedModeSessionResetTitle,
                         null, LocText.ok, null, null));               
                    }
                }
            }
        }
        #endregion
    }
}
