/*
 * Drives a tab that hosts an external application started from a Secret Server secret. Prepare
 * lets the base class run, then, on Windows only, matches the process name against a fixed list; a
 * match turns on embedded mode. Entering full screen needs embedded mode and also needs the error
 * flag, which DisableFullScreenCommand sets, to be clear. Closing first shows a confirmation
 * dialog with the executable name and path, and the session closes only if the user confirms.
 * Recreating the session is not supported, and reconnecting is never offered.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public class SecretServerExternalAppSessionViewModel : SecretServerSessionViewModelBase<CreateSecretServerExternalAppSessionRequest, ExternalApplicationSecret>
    {
        /// <summary>
        /// Set only by Prepare when the process matches EmbedIps; CanEnterFullScreen reads it.
        /// </summary>
        private bool _isEmbeddedMode;      
        /// <summary>
        /// Set by DisableFullScreenCommand and never cleared in this class, so full screen stays
        /// unavailable for the rest of the tab's life.
        /// </summary>
        private bool _isDisablFullScreenModeAfterError;
        private ExternalApplicationSecret _externalApplicationSecret;
        private readonly IMvxNavigationService _navigationService;

        public SecretServerExternalAppSessionViewModel(
            ISessionManager sessionManager,
            IErrorProcessingManager errorProcessingManager,
            IMvxNavigationService navigationService,
            IAppWaitStateManager appWaitStateManager,
            IAppSettings appSettings,
            ISessionNameProvider sessionNameProvider,
            IScreenshotsClientsManager screenshotsClientsManager)
            : base(sessionManager,  appWaitStateManager, sessionNameProvider, screenshotsClientsManager, appSettings)
        {
            _navigationService = navigationService;
            // Marks the tab as connected from construction on; nothing in this class changes it
            // later.
            isConnected = true;

            DisableFullScreenCommand = new MvxCommand(DisableFullScreenCommandAction);
        }

        /// <summary>
        /// Process names whose windows may be embedded in the tab; compared case-insensitively
        /// against the file name of ProcessName, with or without its extension.
        /// </summary>
        private static readonly string[] EmbedIps = {
            "putty",
            "cmd",
            "DesktopManager",
            "DesktopManager64",
            "winscp",
            "WinSCPCompressed.exe"
        };

        public bool OpenInForeground { get; set; }
        public IMvxCommand DisableFullScreenCommand { get; private set; }

        public override string Text => Secret.Name + " - " + SecretSession.Launcher.Name + " - ";

        public override TabModelColor Color => TabModelColor.ExternalAppSessionTabColor;

        public ExternalApplicationSecret ExternalApplicationSecret
        {
            get => _externalApplicationSecret;
            set
            {
                _externalApplicationSecret = value;
                RaisePropertyChanged(() => Connection);
            }
        }

        public bool IsEmbeddedMode
        {
            get => _isEmbeddedMode;
            set
            {
                _isEmbeddedMode = value;
                RaisePropertyChanged(() => IsEmbeddedMode);
                // CanEnterFullScreen depends on this value, so the full-screen command must
                // re-query its enabled state.
                EnterFullScreenModeCommand.RaiseCanExecuteChanged();
            }
        }

        public override void Prepare(CreateSecretServerExternalAppSessionRequest request)
        {
            base.Prepare(request);
            // Embedding is only considered on Windows; on other platforms IsEmbeddedMode stays
            // false.
            if (isWin)
            {
                var processFileName = Path.GetFileName(Connection.ProcessName);
                var processBaseName = Path.GetFileNameWithoutExtension(processFileName);
                // Example: ProcessName "C:\Tools\PuTTY.EXE" gives the file name "PuTTY.EXE" and
                // the base name "PuTTY", and the base name matches "putty" ignoring case. The
                // "WinSCPCompressed.exe" entry can only match the full file name with its
                // extension.
                var embedIp = EmbedIps.Where(str => string.Compare(str, processFileName, true) == 0 || string.Compare(str, processBaseName, true) == 0).FirstOrDefault();
                if (embedIp != null)
                {
                    IsEmbeddedMode = true;
                }
            }
            // CloseAction later reads the process name from this property.
            ExternalApplicationSecret = Connection;
        }

        public override Task RecreateSession()
        {
            // External-app sessions cannot be recreated; any caller gets NotSupportedException.
            throw new NotSupportedException();
        }

        public override Task RecreateSession(ISecretSession secretSession)
        {
            throw new NotSupportedException();
        }

        protected override async void CloseAction()
        {
            // Example: "C:\Apps\winscp.exe" splits into ["C:","Apps","winscp.exe"], so the dialog
            // shows "winscp.exe" and the rejoined full path. A bare name with no separator gives
            // one element and passes null as the path.
            var path = isWin ? 
                ExternalApplicationSecret.ProcessName.Split('\\') : 
                ExternalApplicationSecret.MacProcessName.Split('/');

            var response = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new ConfirmationRequest(Properties.Resources.ExternalAppCloseDialogMessage, path.LastOrDefault(), path.Length > 1 ? string.Join(isWin ? "\\" : "/", path) : null, null));

            // Only a confirming response closes the session; otherwise the tab stays open.
            if (response)
            {
                await sessionManager.CloseSession(sessionId);
            }
        }

        protected override bool CanEnterFullScreen()
        {
            // All three must hold: the tab is embedded, full screen was not disabled after an
            // error, and the tab is not already in full screen.
            return IsEmbeddedMode && !_isDisablFullScreenModeAfterError && !IsInFullScreen;
        }

        /// <summary>
        /// Reconnect is never available for this tab type.
        /// </summary>
        protected override bool CanReconnect() => false;

        private void DisableFullScreenCommandAction()
        {
            // The flag is set before the refresh so the command's re-query sees it and disables
            // full screen.
            _isDisablFullScreenModeAfterError = true;
            EnterFullScreenModeCommand.RaiseCanExecuteChanged();
        }
    }
}
