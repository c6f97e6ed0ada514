using System;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using System.Linq;
using AutoMapper;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Commands;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Interfaces.RecentSecrets;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;


namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// View model containing everything related to the recent connections tab within the application.
    /// </summary>
    public class RecentConnectionsViewModel : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// Recent secret provider used to get recently used connections.
        /// </summary>
        private readonly IRecentSecretProvider recentSecretProvider;

        /// <summary>
        /// Session manager to create sessions.
        /// </summary>
        private readonly ISessionManager sessionManager;

        /// <summary>
        /// Automapper instance provided by the container.
        /// </summary>
        private readonly IMapper mapper;

        /// <summary>
        /// Message instance used to loosely communicate to other view models
        /// </summary>
        private readonly IMvxMessenger messenger;

        /// <summary>
        /// Instance that manages the application's wait state
        /// </summary>
        private readonly IAppWaitStateManager appWaitStateManager;

        /// <summary>
        /// Instance that handles processing and displaying errors to the user
        /// </summary>
        private readonly IErrorProcessingManager errorProcessingManager;

        /// <summary>
        /// Logger specific to this class.
        /// </summary>
        private readonly IMvxLog logger;

        // The recent secret deleted subscription token.
        private readonly MvxSubscriptionToken recentSecretDeletedToken;

        /// <summary>
        /// Backing variable for the recently used secrets collection.
        /// </summary>
        private MvxObservableCollection<RecentSecretViewModel> secrets;

        /// <summary>
        /// Creates an instance of this view model.
        /// </summary>
        public RecentConnectionsViewModel(IRecentSecretProvider recentSecretProvider, ISessionManager sessionManager, IMapper mapper, IMvxMessenger messenger, IAppWaitStateManager appWaitStateManager, IErrorProcessingManager errorProcessingManager, IMvxLogProvider logProvider)
        {
            // Inject dependencies
            this.recentSecretProvider = recentSecretProvider;
            this.sessionManager = sessionManager;
            this.mapper = mapper;
            this.messenger = messenger;
            this.appWaitStateManager = appWaitStateManager;
            this.errorProcessingManager = errorProcessingManager;

            // Create name scoped to this particular class (for log loosely identify area of code messages come from)
            logger = logProvider.GetLogFor<ExplorerViewModel>();

            // The parameter is typed as object because the bound value arrives untyped and is
            // checked in CreateSession.
            CreateSessionCommand = new MvxCommand<object>(CreateSession);
            // The messenger holds subscriptions weakly, so the token is kept in a field to keep
            // this handler alive until Close. Delivery on the main thread lets the handler edit
            // the bound Secrets collection safely.
            recentSecretDeletedToken = messenger.SubscribeOnMainThread<RecentSecretDeletedMessage>(HandleRecentSecretDeleted);
        }

        /// <summary>
        /// Command to connect to the selected recently used connection
        /// </summary>
        public IMvxCommand CreateSessionCommand { get; set; }

        /// <summary>
        /// Returns the custom shipped images at runtime that should be used for this tab
        /// </summary>
        public override TabModelImage? Image => TabModelImage.RecentConnections;

        /// <summary>
        /// The user's recently used connections
        /// </summary>
        public MvxObservableCollection<RecentSecretViewModel> Secrets
        {
            get => secrets;
            set
            {
                secrets = value;
                // Raising the change lets bindings follow the new collection instance; changes
                // inside the collection raise their own events.
                RaisePropertyChanged(() => Secrets);
            }
        }

        /// <summary>
        /// Called when the view model is being prepared to be displayed in the UI.  Gets
        /// the recently used connections (per user) and displays them.
        /// </summary>
        public override void ViewAppearing()
        {
            // Grab recently used secrets to the user and display them
            var recentSecretModel =
                mapper.Map<System.Collections.Generic.IEnumerable<RecentSecretViewModel>>(recentSecretProvider.GetRecentSecrets());

            // Each appearance replaces the whole collection rather than merging, so items removed
            // elsewhere while the tab was hidden are not carried over.
            Secrets = new MvxObservableCollection<RecentSecretViewModel>(recentSecretModel);
        }

        /// <summary>
        /// Called when the view registry is unregistering all views from this view model.  Unsubscribes from any message types.
        /// </summary>
        public override void Close()
        {
            // After this, deletions made elsewhere are no longer mirrored into Secrets.
            messenger.Unsubscribe<RecentSecretDeletedMessage>(recentSecretDeletedToken);
        }

        /// <summary>
        /// Called when one of the create session buttons are pressed.
        /// </summary>
        /// <param name="parameter"></param>
        private async void CreateSession(object parameter)
        {            
            // Any parameter that is not a RecentSecretViewModel, including null, is ignored
            // without feedback.
            if (parameter is RecentSecretViewModel secretViewModel)
            {
                try
                {
                    // The wait state is disposed before any catch block runs, so the busy state
                    // ends on success, cancellation or failure, and is cleared before an error
                    // message is shown.
                    using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
                    {
                        // The command is async void, so every failure must be caught in this
                        // method; nothing awaits the command itself.
                        await sessionManager.CreateSession(secretViewModel.Secret);
                    }
                }
                catch (OperationCanceledException)
                {
                    // User canceled connection attempt.
                }
                catch (ConnectionCanceledByUserException)
                {
                    // User canceled connection attempt.
                }
                catch (ConnectionUnpublishedException)
                {
                    // Connection is not published; nothing to show.
                }
                catch (Exception ex)
                {
                    // Only errors other than the cancellation and unpublished cases reach here.
                    // The user sees the message text, while the log gets the full exception.
                    await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                    logger.Error($"Fatal error occurred displaying connection {ex}");
                }
            }
        }
        
        /// <summary>
        /// Called when a recent secret is deleted from the datastore.  Keeps our view models in sync.
        /// </summary>
        /// <param name="message"></param>
        private void HandleRecentSecretDeleted(RecentSecretDeletedMessage message)
        {
            // Find the matching view model
            var viewModel =
                Secrets?.FirstOrDefault(x
                    => x.Secret.SecretRepositoryId == message.RepositoryId && x.Secret.Id == message.SecretId);

            // No match means the deleted secret is not in this list or was already removed, so
            // nothing changes.
            if (viewModel != null)
            {
                // Remove it
                Secrets.Remove(viewModel);
            }
        }
    }
}
