/*
 * Lists the configured Secret Server repositories in a dialog and turns each user action into a
 * dialog result. Prepare loads the repositories from the provider, sorts them by name and maps
 * them into row view models. Add, edit and close end this dialog with a
 * ConfigurationSecretServerResponse whose flags and id tell the caller which dialog to open next.
 * Remove confirms, deletes through the configuration manager and updates the list in place, and a
 * messenger subscription also drops rows whose repository is deleted elsewhere.
 */
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Linq;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ConfigurationSecretServersDialogViewModel : DialogViewModelBase<DummyRequest, ConfigurationSecretServerResponse>
    {
        // Resolved Services
        private readonly IMapper _mapper;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;
        private readonly IConfigurationManager _configurationManager;

        public ConfigurationSecretServersDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IMapper mapper,
            IConfigurationManager configurationManager,
            IAppWaitStateManager appWaitStateManager,
            IMvxMessenger messenger
            ) : base(navigationService, localization, appWaitStateManager)
        {
            _mapper = mapper;
            _secretRepositoriesProvider = secretRepositoriesProvider;
            _configurationManager = configurationManager;
            CloseCommand = new MvxCommand(CloseDialog);
            AddCommand = new MvxCommand(AddSecretServer);
            RemoveCommand = new MvxCommand<SecretServerRepositoryViewModel>(RemoveSecretServer);
            EditCommand = new MvxCommand<SecretServerRepositoryViewModel>(EditSecretServer);
            // The handler runs on the main thread, so it can change the bound collection. It
            // matches rows by Id rather than by reference, and an unknown Id leaves the list
            // unchanged.
            _messengerToken = messenger.SubscribeOnMainThread<RepositoryDeletedMessage>(msg =>
            {
                var secretserver = SecretServers.Where(ss => ss.Id == msg.RepositoryId).FirstOrDefault();
                if (secretserver != null)
                {
                    SecretServers.Remove(secretserver);
                }
            });
        }

        /// <summary>
        /// Setting a new collection raises a change notification so bindings pick up the
        /// replacement; edits to the collection itself notify through the observable collection.
        /// </summary>
        public MvxObservableCollection<SecretServerRepositoryViewModel> SecretServers
        {
            get => _secretServers; set
            {
                _secretServers = value;
                RaisePropertyChanged(() => SecretServers);
            }
        }
        public IMvxCommand CloseCommand { get; private set; }
        public IMvxCommand AddCommand { get; private set; }
        public IMvxCommand EditCommand { get; private set; }
        public IMvxCommand RemoveCommand { get; private set; }

        public override void Prepare(DummyRequest request)
        {
            base.Prepare(request);
            // Only repositories of the SecretServer type are loaded, ordered by Name, so the rows
            // start out alphabetical.
            var secretServers = _secretRepositoriesProvider.GetRepositories(SecretRepositoryType.SecretServer).OrderBy(s => s.Name);
            var mapped = _mapper.Map<System.Collections.Generic.IEnumerable<SecretRepository>, System.Collections.Generic.IEnumerable<SecretServerRepositoryViewModel>>(secretServers);
            SecretServers = new MvxObservableCollection<SecretServerRepositoryViewModel>(mapped);
        }

        /// <summary>
        /// The base class's close path is routed to the same response as the Close command.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CloseDialog();
        }

        private async void AddSecretServer()
        {
            await FinishDialog(new ConfigurationSecretServerResponse
            {
                OpenCreateSecretServerDialog = true
            });
        }

        /// <summary>
        /// Only the row's Id goes back to the caller, which uses it to find the repository to edit.
        /// </summary>
        private async void EditSecretServer(SecretServerRepositoryViewModel secretServer)
        {
            await FinishDialog(new ConfigurationSecretServerResponse
            {
                OpenEditSecretServerDialog = true,
                RepositoryId = secretServer.Id
            });
        }

        private async void CloseDialog()
        {
            // Both open flags stay false, so the caller opens no follow-up dialog.
            await FinishDialog(new ConfigurationSecretServerResponse
            {
                OpenCreateSecretServerDialog = false
            });
        }

        private async void RemoveSecretServer(SecretServerRepositoryViewModel secretServer)
        {
            // The confirmation shows the server's Name, and the delete runs only if the user
            // accepts.
            var requestInput = new ConfirmationRequest(Resources.Connections_ConfirmRemove, secretServer.Name, Resources.Dialog_Yes);
            var response = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(requestInput);

            if (response)
            {
                await _configurationManager.DeleteSecretServer(secretServer.Id);

                // The row is removed only after the delete call has finished without throwing.
                SecretServers.Remove(secretServer);
            }
        }

        /// <summary>
        /// The token is kept for the view model's lifetime, because an MvvmCross subscription stays
        /// active only while its token is still referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _messengerToken;

        private MvxObservableCollection<SecretServerRepositoryViewModel> _secretServers;
    }
}
