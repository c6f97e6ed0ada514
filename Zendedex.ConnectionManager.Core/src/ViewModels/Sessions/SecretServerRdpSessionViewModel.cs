/*
 * Drives a Secret Server RDP session tab. The base class prepares the request, and this class
 * publishes the resulting connection as a bindable RdpSecret and selects the RDP tab color.
 */
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public class SecretServerRdpSessionViewModel : SecretServerSessionViewModelBase<CreateSecretServerRdpSessionRequest, RdpSecret>, IRdpSessionViewModel
    {
        private RdpSecret _rdpSecret;

        public SecretServerRdpSessionViewModel(ISessionManager sessionManager, IAppSettings appSettings, IAppWaitStateManager appWaitStateManager,
            ISessionNameProvider sessionNameProvider, IScreenshotsClientsManager screenshotsClientsManager
            )
            : base(sessionManager, appWaitStateManager, sessionNameProvider, screenshotsClientsManager, appSettings)
        {
        }

        public override TabModelColor Color => TabModelColor.RdpSessionTabColor;

        public RdpSecret RdpSecret
        {
            get => _rdpSecret;
            set
            {
                _rdpSecret = value;
                RaisePropertyChanged(() => RdpSecret);
            }
        }

        public override void Prepare(CreateSecretServerRdpSessionRequest request)
        {
            base.Prepare(request);
            // Copies the connection prepared by the base into RdpSecret so bound views get a
            // change notification.
            RdpSecret = Connection;
        }
    }
}
