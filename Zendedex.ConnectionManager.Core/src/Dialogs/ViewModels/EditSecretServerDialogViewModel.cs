/*
 * Edits an existing Secret Server repository in the shared modify dialog. Prepare keeps the
 * request's repository as the original and binds a mapped copy to SecretServerRepository.
 * HasChanges compares that copy with the original. The selected template ids are read from the
 * copy's SecretTempletes and written back to it. The constructor only passes its services to the
 * base, along with a logger made for this type.
 */
using System.Linq;
using Autofac.Features.OwnedInstances;
using AutoMapper;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EditSecretServerDialogViewModel : ModifySecretServerDialogViewModel<SecretServerDialogRequest>
    {
        /// <summary>
        /// The received repository is never edited here; it is only compared with the copy.
        /// </summary>
        private SecretServerRepository origSecretServerModel;

        public override void Prepare(SecretServerDialogRequest request)
        {
            base.Prepare(request);
            origSecretServerModel = request.Repository;
            // All edits go to this new copy, so the original keeps its values if the dialog is
            // abandoned.
            SecretServerRepository = mapper.Map<SecretServerRepository>(origSecretServerModel);
        }

        public EditSecretServerDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IMapper mapper,
            ISecretServerConnectionManager connectionManager,
            IAppSettings appSettings,
            Owned<ISecretServerDataProvider> dataProvider,
            IAppWaitStateManager appWaitStateManager,
            IMvxLogProvider logProvider,
            ITlsValidatonManager tlsValidatonManager) : base(navigationService, localization, validation, mapper, connectionManager, appSettings, dataProvider, appWaitStateManager, logProvider.GetLogFor<EditSecretServerDialogViewModel>(), tlsValidatonManager)
        {

        }

        /// <summary>
        /// The ids are read from the copy, so they pick up whatever UpdateSecretTemplates last
        /// wrote.
        /// </summary>
        protected override string[] Templates => SecretServerRepository.SecretTempletes;

        /// <summary>
        /// True as soon as any edit makes the copy unequal to the original, including a changed
        /// template selection.
        /// </summary>
        protected override bool HasChanges => !SecretServerRepository.Equals(origSecretServerModel);

        public override void UpdateSecretTemplates()
        {
            // The checked template ids are written to the bound copy, so they take effect only
            // when the dialog is saved.
            SecretServerRepository.SecretTempletes = SecretTemplates.Where(c => c.IsChecked).Select(c => c.Id).ToArray();
        }
    }
}
