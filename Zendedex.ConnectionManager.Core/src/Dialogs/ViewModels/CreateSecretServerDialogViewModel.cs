/*
 * Backs the dialog for creating a new secret server connection, reusing the shared edit-dialog
 * base for its services and behaviour. It supplies a fixed list of template names and, once the
 * base has prepared, starts the dialog with a new repository whose authentication type is Local.
 */
using Autofac.Features.OwnedInstances;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Common.Interfaces;
using AutoMapper;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CreateSecretServerDialogViewModel :
        ModifySecretServerDialogViewModel<DummyRequest>
    {
        /// <summary>
        /// Passes every dependency straight to the base, turning the log provider into a logger
        /// tagged with this class.
        /// </summary>
        public CreateSecretServerDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IMapper mapper,
            ISecretServerConnectionManager connectionManager,
            IAppSettings appSettings,
            Owned<ISecretServerDataProvider> dataProvider,
            IAppWaitStateManager appWaitStateManager,
            IMvxLogProvider logProvider,
            ITlsValidatonManager tlsValidatonManager)
            : base(
                navigationService,
                localization,
                validation,
                mapper,
                connectionManager,
                appSettings,
                dataProvider,
                appWaitStateManager,
                logProvider.GetLogFor<CreateSecretServerDialogViewModel>(),
                tlsValidatonManager)
        { }

        /// <summary>
        /// Static, so every dialog instance shares this one array; the base reads it through
        /// Templates.
        /// </summary>
        private static readonly string[] templates = new[] { "Local", "Active Directory", "Radius", "LDAP", "Azure", "Discover" };

        protected override string[] Templates => templates;

        public override void Prepare(DummyRequest request)
        {
            base.Prepare(request);

            // Set after base.Prepare, so this new repository and Local auth type hold even if the
            // base assigned values.
            SecretServerRepository = new SecretServerRepository();
            AuthType = SecretServerAuthType.Local;
        }
    }
}
