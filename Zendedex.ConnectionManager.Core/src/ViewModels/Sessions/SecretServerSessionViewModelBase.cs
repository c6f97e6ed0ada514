using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// Base for session tabs opened from a secret server secret: keeps the server's session and the
    /// connection data (TConnection) the launcher gave for it.
    /// </summary>
    public abstract class SecretServerSessionViewModelBase<TRequest, TConnection> : SessionViewModelBase<TRequest, SecretServerSecret>, ISecretSessionViewModel
        where TRequest : CreateSecretServerSessionRequest<TConnection>
        where TConnection : Secret
    {
        protected readonly ISessionNameProvider _sessionNameProvider;

        protected SecretServerSessionViewModelBase(ISessionManager sessionManager, IAppWaitStateManager appWaitStateManager,
            ISessionNameProvider sessionNameProvider, IScreenshotsClientsManager screenshotsClientsManager, IAppSettings appSettings)
            : base(sessionManager, appWaitStateManager, screenshotsClientsManager, appSettings)
        {
            _sessionNameProvider = sessionNameProvider;
            RecreateSessionInteraction = new MvxInteraction<SecretServerSecret>();
        }

        /// <summary>The secret server's session this tab shows.</summary>
        public ISecretSession SecretSession { get; private set; }

        /// <summary>The connection data of the session (null when the session's secret is of another kind).</summary>
        public TConnection Connection { get; private set; }

        public override string Text => _sessionNameProvider.CreateSessionName(SecretSession);

        public override void Prepare(TRequest request)
        {
            base.Prepare(request);
            SecretSession = request.SecretSession;
            Connection = request.Connection;
        }

        /// <summary>The server records the session when its launcher asks for it.</summary>
        public override bool IsVideoRecording => SecretSession?.SessionRecordingRequired == true;

        /// <summary>Takes a screenshot of the session's view and gives it (the last one when a capture is running).</summary>
        object IScreenshotProvider.CreateScreenshot()
        {
            if (updateScreenshotsTask == null)
            {
                CreateScreenshot();
            }
            return ScreenShot;
        }

        /// <summary>
        /// Each frame of the screenshot loop goes to the server session's recorder (its current
        /// screenshot and, when recording, a segment), which also reads the session's status. A
        /// frame the server doesn't take is only logged: the loop goes on.
        /// </summary>
        protected override async Task SaveScreenshot()
        {
            try
            {
                await Mvx.IoCProvider.Resolve<ISecretSessionManager>().UpdateSessionClientConnected(SecretSession, this).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor(GetType()).Warn($"Session {SessionId}: frame not recorded ({ex.Message})");
            }
        }

        /// <summary>
        /// Recreates the tab's session on a new server session (the server gives a new one when a
        /// session is relaunched).
        /// </summary>
        public virtual Task RecreateSession(ISecretSession secretSession)
        {
            SecretSession = secretSession;
            Connection = secretSession?.Secret as TConnection;
            var recreated = RecreateSession();
            // The view reconnects with the new session's connection data.
            RecreateSecretSessionInteraction.Raise(Connection);
            return recreated;
        }

        /// <summary>Raised with the connection data of the new server session when the tab's session is recreated.</summary>
        public MvxInteraction<TConnection> RecreateSecretSessionInteraction { get; } = new MvxInteraction<TConnection>();
    }
}
