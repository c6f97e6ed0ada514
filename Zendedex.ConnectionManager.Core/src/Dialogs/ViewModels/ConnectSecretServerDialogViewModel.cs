/*
 * A Secret Server connect dialog view model built on the generic base, bound to
 * SecretServerDialogRequest. Prepare takes the repository from the request and sets LoginUrl to
 * AlreadyLoggedInUrl. When the view appears, it may start connecting at once, depending on the
 * stored auth settings. SetConnectingStatusCommand lets a bound view switch the inherited
 * Connecting flag on or off.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ConnectSecretServerDialogViewModel : ConnectSecretServerDialogViewModel<SecretServerDialogRequest>
    {
        #region Fields

        public ConnectSecretServerDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization, IValidation validation, ISecretServerConnectionManager connectionManager,
            IAppWaitStateManager appWaitStateManager, IMvxLogProvider logProvider, IAppSettings appSettings)
            : base(navigationService, localization, validation, connectionManager, appWaitStateManager,
                logProvider.GetLogFor<ConnectSecretServerDialogViewModel>(), appSettings)
        {
            // The command only forwards its bool to the base class's Connecting property through
            // SetConnectingStatus.
            SetConnectingStatusCommand = new MvxCommand<bool>(SetConnectingStatus);
        }


        public IMvxCommand<bool> SetConnectingStatusCommand { get; private set; }

        private bool _connectingAtStart;
        /// <summary>
        /// Set true only by ViewAppeared when it starts an automatic connect; nothing in this class
        /// resets it.
        /// </summary>
        public bool ConnectingAtStart 
        {
            get => _connectingAtStart;
            set 
            {
                _connectingAtStart = value;
                RaisePropertyChanged(() => ConnectingAtStart);
            }
        }

        public override void Prepare(SecretServerDialogRequest request)
        {
            // The base handles the request first; LoginUrl is then overwritten with
            // AlreadyLoggedInUrl.
            base.Prepare(request);
            SecretServerRepository = request.Repository;
            LoginUrl = AlreadyLoggedInUrl;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Auto-connect needs AuthType Integrated plus either Radius or Google two-factor with
            // StoreCredentials, or no two-factor with both Username and Password non-blank. For
            // example, Integrated, None, Username "u" and Password " " does not connect, because a
            // whitespace-only password fails the check.
            bool authenticationParametersAlreadyEntered = (TwoFactorAuthType == Common.Constants.SecretServerTwoFactorAuthType.Radius 
                                                                || TwoFactorAuthType == Common.Constants.SecretServerTwoFactorAuthType.Google) 
                                                                && StoreCredentials;

            bool shouldAutoConnect = (authenticationParametersAlreadyEntered
                || (
                    TwoFactorAuthType == Common.Constants.SecretServerTwoFactorAuthType.None
                    && !string.IsNullOrWhiteSpace(Password)
                    && !string.IsNullOrWhiteSpace(Username)
                ))
                && AuthType == Common.Constants.SecretServerAuthType.Integrated;


            if (shouldAutoConnect)
            {
                // The flag is raised before ConnectAction runs, so bindings see it before
                // connecting begins.
                ConnectingAtStart = true;
                ConnectAction();
            }
        }

        private void SetConnectingStatus(bool status)
        {
            Connecting = status;
        }


        #endregion Methods
    }
}
