/*
 * Lets the user edit an existing RDP secret by reusing the create-secret dialog's flow. Prepare
 * keeps a snapshot of the incoming secret, and HasChanges later compares the current Secret and
 * its credentials against that snapshot.
 */
using AutoMapper;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EditRdpSecretDialogViewModel : CreateRdpSecretDialogViewModel
    {
        private readonly IMapper _mapper;

        public EditRdpSecretDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IValidation validation, IMapper mapper, IAppWaitStateManager appWaitStateManager,
            ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings) :
            base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
        {
            _mapper = mapper;
        }

        private RdpSecret _oldSecret;

        public override void Prepare(RdpSecretRequest request)
        {
            base.Prepare(request);

            // The snapshot is mapped from the request's secret before its credentials are handed
            // to SetCredentials, giving HasChanges a baseline.
            _oldSecret = _mapper.Map<RdpSecret>(request.Secret);
            SetCredentials(_oldSecret.Credentials);
        }

        protected override bool Edit => true;

        /// <summary>
        /// True if the secret differs from the snapshot or IsEqualCredentials rejects the current
        /// credentials. Prepare must run first, since _oldSecret is null until then.
        /// </summary>
        protected override bool HasChanges => !_oldSecret.Equals(Secret) || !IsEqualCredentials(Secret.Credentials);
    }
}
