/*
 * Reuses the SSH secret creation dialog to edit an existing secret: Prepare snapshots the incoming
 * secret and loads its credentials, and HasChanges compares the current state against that
 * snapshot.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    using AutoMapper;
    using Autofac.Features.OwnedInstances;
    using MvvmCross.Navigation;
    using Zendedex.ConnectionManager.Common.Interfaces;
    using Zendedex.ConnectionManager.Common.Models;
    using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
    using Zendedex.ConnectionManager.Core.Localization;
    using Zendedex.ConnectionManager.Core.Managers;
    using Zendedex.ConnectionManager.Core.Validation.Rules;

    public class EditSshSecretDialogViewModel : CreateSshSecretDialogViewModel
    {
        /// <summary>
        /// Baseline copy of the secret, set only in Prepare, so HasChanges needs Prepare to run
        /// first.
        /// </summary>
        private SshSecret _preEdit;

        public EditSshSecretDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IValidation validation, IMapper mapper, Owned<IPassphraseFitsPrivateKeyFile> passphraseFitsPrivateKeyFile,
            IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager,
            IAppSettings appSettings) : base(navigationService, localization, validation, mapper,
            passphraseFitsPrivateKeyFile, appWaitStateManager, localSecretManager, appSettings)
        {
        }

        public override void Prepare(SshSecretRequest request)
        {
            base.Prepare(request);

            // AutoMapper builds a new SshSecret from request.Secret as the baseline.
            _preEdit = mapper.Map<SshSecret>(request.Secret);
            SetCredentials(_preEdit.Credentials);
        }

        /// <summary>
        /// Puts the base dialog into edit mode.
        /// </summary>
        protected override bool Edit => true;

        protected override bool HasChanges
        {
            // Any difference in the secret or its credentials counts as a change.
            get { return !_preEdit.Equals(Secret) || !IsEqualCredentials(Secret.Credentials); }
        }
    }
}
