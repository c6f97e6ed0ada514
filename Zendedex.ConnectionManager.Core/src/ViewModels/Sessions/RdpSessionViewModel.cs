/*
 * Tab view model for an RDP session. Prepare copies the request's RDP secret into a property that
 * raises change notification. The tab's label is derived from that secret, and its color is a
 * fixed RDP color.
 */
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Managers;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public class RdpSessionViewModel : SessionViewModelBase<CreateRdpSessionRequest, RdpSecret>, IRdpSessionViewModel, ILocalStorageViewModel
    {
        private RdpSecret _rdpSecret;
        private readonly ISessionNameProvider _sessionNameProvider;
        private readonly IErrorProcessingManager _errorProcessingManager;

        public RdpSessionViewModel(ISessionManager sessionManager, IErrorProcessingManager errorProcessingManager, 
            ISessionNameProvider sessionNameProvider, IAppWaitStateManager appWaitStateManager, 
            IScreenshotsClientsManager screenshotsClientsManager, IAppSettings appSettings) : base(sessionManager, appWaitStateManager, screenshotsClientsManager, appSettings)
        {
            _errorProcessingManager = errorProcessingManager;
            _sessionNameProvider = sessionNameProvider;

            RecreateSessionInteraction = new MvxInteraction<RdpSecret>();
        }
        
        /// <summary>
        /// Computed on every read by passing the current RdpSecret to the name provider, so it
        /// reflects whichever secret was last assigned.
        /// </summary>
        public override string Text => _sessionNameProvider.CreateSessionName(RdpSecret);

        public override TabModelColor Color => TabModelColor.RdpSessionTabColor;

        public RdpSecret RdpSecret
        {
            get { return _rdpSecret; }
            set
            {
                _rdpSecret = value;                
                RaisePropertyChanged(() => RdpSecret);
            }
        }

        public override void Prepare(CreateRdpSessionRequest request)
        {
            base.Prepare(request);

            // Runs after base.Prepare. Assigning through the property rather than the field raises
            // the RdpSecret change, so bound views pick up the new secret.
            RdpSecret = request.Secret;
        }
    }
}
