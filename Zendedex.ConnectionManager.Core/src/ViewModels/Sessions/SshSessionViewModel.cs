using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Managers;
using MvvmCross.ViewModels;
using System;
using System.Security;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// View model for one SSH terminal tab; commands and keys are pushed to the view through
    /// interactions rather than sent from here.
    /// </summary>
    public class SshSessionViewModel : SessionViewModelBase<CreateSshSessionRequest, SshSecret>, ISshSessionViewModel, ILocalStorageViewModel
    {
        private string _userName;
        private SshSecret _secret;
        private SecureString _securePassword;
        private readonly ISessionNameProvider _sessionNameProvider;
        private readonly IUserSettingsProvider _userSettingsProvider;
        private readonly IErrorProcessingManager _errorProcessingManager;

        public SshSessionViewModel(ISessionManager sessionManager, IErrorProcessingManager errorProcessingManager,
            IAppWaitStateManager appWaitStateManager, 
            IUserSettingsProvider userSettingsProvider, ISessionNameProvider sessionNameProvider,
            IScreenshotsClientsManager screenshotsClientsManager,IAppSettings appSettings)
            : base(sessionManager, appWaitStateManager, screenshotsClientsManager, appSettings)
        {
            _userSettingsProvider = userSettingsProvider;
            _errorProcessingManager = errorProcessingManager;
            _sessionNameProvider = sessionNameProvider;

            // Interactions are created once here and never replaced, so views can subscribe to
            // them right after construction.
            ExecuteCommandInteraction = new MvxInteraction<string[]>();
            // RecreateSessionInteraction is assigned here but is not raised anywhere in this
            // class.
            RecreateSessionInteraction = new MvxInteraction<SshSecret>();
            ExecuteConsoleKeyInteraction = new MvxInteraction<ConsoleKey>();
        }

        /// <summary>
        /// Interaction used to send commands to the view
        /// </summary>
        public MvxInteraction<string[]> ExecuteCommandInteraction { get; private set; }

        /// <summary>
        /// Interaction used to send keys to the view
        /// </summary>
        public MvxInteraction<ConsoleKey> ExecuteConsoleKeyInteraction { get; private set; }

        /// <summary>
        /// Commands thats executed by calling the view model's interaction request
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public async Task ExecuteCommand(string[] commandText)
        {
            // Raising goes through the base Execute wrapper, so the view receives the command
            // array only when that wrapper runs the action.
            await Execute(() => ExecuteCommandInteraction.Raise(commandText));
        }

        /// <summary>
        /// Commands thats executed by calling the view model's interaction request
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public async Task ExecuteConsoleKeyCommand(ConsoleKey key)
        {
            await Execute(() => ExecuteConsoleKeyInteraction.Raise(key));
        }

        /// <summary>
        /// Session text
        /// </summary>
        public override string Text
        {
            // The tab caption is recomputed from the secret on every read, so a null secret before
            // Prepare reaches the name provider.
            get { return _sessionNameProvider.CreateSessionName(_secret); }
        }

        public override TabModelColor Color => TabModelColor.SshSessionTabColor;

        /// <summary>
        /// Secret associated with the selected secret or folder
        /// </summary>
        public SshSecret SshSecret
        {
            get { return _secret; }
            // Setting the secret notifies only SshSecret; Text is derived from the same secret but
            // raises no change of its own.
            set
            {
                _secret = value;
                RaisePropertyChanged(() => SshSecret);
            }
        }

        /// <summary>
        /// Prepare the view model request
        /// </summary>
        /// <param name="request"></param>
        public override void Prepare(CreateSshSessionRequest request)
        {
            base.Prepare(request);
            // The request secret is stored without copying, so filling in terminal colors below
            // changes the caller's secret object too.
            _secret = request.Secret;

            // Get ssh terminal colors, if null, set them to the user settings.
            if (_secret.TerminalColors == null)
                _secret.TerminalColors = _userSettingsProvider.UserSettings.SshSettings.TerminalColors;
        }

        /// <summary>
        /// User name entered by the user
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        /// Secure password entered by the user
        /// </summary>
        public SecureString SecurePassword
        {
            get { return _securePassword; }
            // The SecureString is held by reference; this class never disposes or clears it.
            set
            {
                _securePassword = value;
                RaisePropertyChanged(() => SecurePassword);
            }
        }
    }
}
