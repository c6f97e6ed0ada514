/*
 * Drives an SSH session tab that opens from a Secret Server secret. Prepare fills in missing
 * terminal colors from the user's SSH settings, then publishes the connection as SshSecret.
 * Command lines and single key presses reach the view through two MvvmCross interactions, which a
 * subscribed view receives. Each Raise runs inside the base Execute helper.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public class SecretServerSshSessionViewModel : SecretServerSessionViewModelBase<CreateSecretServerSshSessionRequest, SshSecret>, ISshSessionViewModel
    {
        private string _userName;
        private SshSecret _sshSecret;
        private SecureString _securePassword;
        private readonly IUserSettingsProvider _userSettingsProvider;

        public SecretServerSshSessionViewModel(
            ISessionManager sessionManager,
            IAppWaitStateManager appWaitStateManager,
            ISessionNameProvider sessionNameProvider, 
            IUserSettingsProvider userSettingsProvider,
            IScreenshotsClientsManager screenshotsClientsManager, 
            IAppSettings appSettings
            )
            : base(sessionManager, appWaitStateManager, sessionNameProvider, screenshotsClientsManager, appSettings)
        {
            _userSettingsProvider = userSettingsProvider;
            // Created in the constructor so they exist before any view subscribes to them.
            ExecuteCommandInteraction = new MvxInteraction<string[]>();
            ExecuteConsoleKeyInteraction = new MvxInteraction<ConsoleKey>();

        }

        public MvxInteraction<string[]> ExecuteCommandInteraction { get; private set; }
        public MvxInteraction<ConsoleKey> ExecuteConsoleKeyInteraction { get; private set; }

        public override TabModelColor Color => TabModelColor.SshSessionTabColor;

        public SshSecret SshSecret
        {
            get => _sshSecret;
            set
            {
                _sshSecret = value;
                RaisePropertyChanged(() => SshSecret);
            }
        }

        public override void Prepare(CreateSecretServerSshSessionRequest request)
        {
            base.Prepare(request);
            // Only fills colors when the secret has none, so colors already set on it are kept.
            // This changes the Connection object itself before SshSecret is assigned.
            if (Connection.TerminalColors == null)
                Connection.TerminalColors = _userSettingsProvider.UserSettings.SshSettings.TerminalColors;
            SshSecret = Connection;
        }


        /// <summary>
        /// UserName and SecurePassword only store the value and notify bindings; nothing in this
        /// class sets them.
        /// </summary>
        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public SecureString SecurePassword
        {
            get => _securePassword;
            set
            {
                _securePassword = value;
                RaisePropertyChanged(() => SecurePassword);
            }
        }

        public Task ExecuteCommand(string[] commandText)
        {
            // Raises the interaction through the base Execute helper and returns that helper's
            // task to the caller.
            return Execute(() => ExecuteCommandInteraction.Raise(commandText));
        }

        public Task ExecuteConsoleKeyCommand(ConsoleKey key)
        {
            // Same path as ExecuteCommand, but sends a single ConsoleKey instead of command lines.
            return Execute(() => ExecuteConsoleKeyInteraction.Raise(key));
        }
    }
}
