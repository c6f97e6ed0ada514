using System.Threading.Tasks;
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

        /// <summary>Takes a screenshot of the session's view and gives it (the last one when a capture is running).</summary>
        object IScreenshotProvider.CreateScreenshot()
        {
            CreateScreenshot();
            return ScreenShot;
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
