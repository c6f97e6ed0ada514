/*
 * Drives a dialog that collects Secret Server connection details, copies them into a repository
 * object, validates them and opens a connection. ConnectAction either raises ReloadWebInteraction
 * for web sign-in (EmptyValue auth) or calls Connect, and SetTokenCommand stores a received token
 * and also calls Connect. Connect validates, runs Connect2 inside a wait state, then validates
 * again so that a connection failure shows up as a validation error, and on success
 * ConnectionCompleted finishes the dialog with the new connection. A derived class must assign
 * SecretServerRepository before any validation or connection, since both read and write that
 * object. Every property change re-evaluates the commands through InterceptRaisePropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Exceptions;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public abstract class ConnectSecretServerDialogViewModel<TRequest> : DialogWithValidationViewModelBase<TRequest, SecretServerConnectDialogResponse>
    {
        private bool _connecting;
        private bool _storeCredentials;
        private bool _disableStoreCredentials;
        private readonly ISecretServerConnectionManager _connectionManager;
        protected readonly IAppSettings appSettings;
        private SecretServerTwoFactorAuthType _twoFactorAuthType;
        private SecretServerRepository _secretServerRepository;
        /// <summary>
        /// Set by ConnectToSecretServer and returned in the success response; most failure paths in
        /// Connect2 reset it to null.
        /// </summary>
        protected ISecretServerConnection connection;
        private string _username;
        private string _domain;
        private string _pinCode;
        private string _sSName;
        private string _sSUrl;
        private string _loginUrl;
        private SecretServerAuthType _authType;
        /// <summary>
        /// The password is held only as a SecureString; the plain Password property never returns
        /// it.
        /// </summary>
        private SecureString _password;
        private bool _isLaunchAutomatically;
        protected readonly IMvxLog log;
        private bool _bypassCert;

        public ConnectSecretServerDialogViewModel(
            IMvxNavigationService navigationService
            , ILocalization localization
            , IValidation validation
            , ISecretServerConnectionManager connectionManager
            , IAppWaitStateManager appWaitStateManager
            , IMvxLog log
            , IAppSettings appSettings)
            : base(navigationService, localization, validation, appWaitStateManager)
        {
            this.log = log;
            _connectionManager = connectionManager;
            this.appSettings = appSettings;
            // The view pushes the password in through this command because the Password getter
            // always yields an empty string.
            SetPasswordCommand = new MvxCommand<SecureString>(password =>
            {
                SecurePassword = password;
            });

            SetTokenCommand = new MvxCommand<SecretServerToken>(token =>
            {
                // This needs _secretServerRepository to be assigned already; the connection then
                // starts without being awaited.
                _secretServerRepository.Token = token;
                //so we can now connect
                var _ = Connect();
            });
            ReloadWebInteraction = new MvxInteraction<UpdateCommandsRequest>();
            // Connect is blocked while a connection is running. For EmptyValue (web sign-in)
            // nothing else is needed. Otherwise Username and the unwrapped password must be
            // non-blank, and a PIN is required only when two-factor is Yubico.
            ConnectCommand = new MvxCommand(ConnectAction, () => !Connecting &&
                                                                (AuthType == SecretServerAuthType.EmptyValue ||
                                                                ((!string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(new NetworkCredential(string.Empty, SecurePassword).Password)) &&
                                                                (TwoFactorAuthType != SecretServerTwoFactorAuthType.Yubico || !string.IsNullOrEmpty(PinCode)))));
            CancelCommand = new MvxCommand(CancelConnectAction);
        }

        private static readonly string[] urlSuffixes = new string[] { ".com", ".net", ".org" };

        public string[] URLSuffixes => urlSuffixes;

        /// <summary>
        /// Query string appended by AlreadyLoggedInUrl; sessionToken is left with no value.
        /// </summary>
        private static readonly string loginParams = "?ReturnUrl=%2fsafe&sessionToken=";

        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand ConnectCommand { get; private set; }

        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }

        public IMvxCommand<SecretServerToken> SetTokenCommand { get; private set; }

        public MvxInteraction<UpdateCommandsRequest> ReloadWebInteraction { get; private set; }

        protected SecretServerRepository SecretServerRepository
        {
            get => _secretServerRepository;
            // Values go straight into backing fields, so they raise no per-field notifications.
            // Password is the exception: it goes through SecurePassword and raises one. Storing
            // credentials is disabled outside IMC mode, and also when the repository carries
            // settings that forbid saving; null settings in IMC mode leave it enabled.
            set
            {
                _secretServerRepository = value;
                _sSUrl = _secretServerRepository.Url;
                _sSName = _secretServerRepository.Name;
                _domain = _secretServerRepository.Domain;
                _pinCode = _secretServerRepository.PinCode;
                _authType = _secretServerRepository.AuthType;
                _username = _secretServerRepository.UserName;
                Password = _secretServerRepository.Password;
                _isLaunchAutomatically = _secretServerRepository.IsAutoload;
                _twoFactorAuthType = _secretServerRepository.TwoFactorAuthType;
                _storeCredentials = _secretServerRepository.StoreCredentialsInLocalStorage;
                DisableStoreCredentials = appSettings.ApplicationMode != ApplicationMode.IMC || (_secretServerRepository.ConnectionManagerSettings != null && !_secretServerRepository.ConnectionManagerSettings.AllowSavingSecretServerCredentials);
            }
        }

        public bool IsLaunchAutomatically
        {
            get => _isLaunchAutomatically;
            set
            {
                _isLaunchAutomatically = value;
                var _ = RaisePropertyChanged(nameof(IsLaunchAutomatically));
            }
        }

        public string SSName
        {
            get => _sSName;
            set
            {
                _sSName = value;
                RaisePropertyChanged(nameof(SSName));
            }
        }

        public string SSUrl
        {
            get => _sSUrl;
            set
            {
                _sSUrl = value;
                var _ = RaisePropertyChanged(nameof(SSUrl));
            }
        }
        public string LoginUrl
        {
            get => _loginUrl;
            set
            {
                _loginUrl = value;
                RaisePropertyChanged(nameof(LoginUrl));
            }
        }

        public SecretServerAuthType AuthType
        {
            get => _authType;
            set
            {
                _authType = value;
                // Web sign-in cannot be launched automatically, so picking EmptyValue clears that
                // flag.
                if (_authType == SecretServerAuthType.EmptyValue)
                {
                    IsLaunchAutomatically = false;
                }
                var _ = RaisePropertyChanged(nameof(AuthType));
            }
        }

        public bool Connecting
        {
            get => _connecting;
            set
            {
                _connecting = value;
                var _ = RaisePropertyChanged(nameof(Connecting));
            }
        }

        public string Domain
        {
            get => _domain;
            set
            {
                _domain = value;
                var _ = RaisePropertyChanged(nameof(Domain));
            }
        }
        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertyChanged(nameof(Username));
            }
        }

        public string Password
        {
            // Reads always give "" so the clear-text password is never bound back to the view;
            // writes convert to SecureString.
            get => "";
            set
            {
                SecurePassword = value.ToSecureString();
            }
        }

        public SecureString SecurePassword
        {
            get => _password;
            set
            {
                _password = value;
                var _ = RaisePropertyChanged(nameof(SecurePassword));
            }
        }

        public SecretServerTwoFactorAuthType TwoFactorAuthType
        {
            get => _twoFactorAuthType;
            set
            {
                _twoFactorAuthType = value;
                var _ = RaisePropertyChanged(nameof(TwoFactorAuthType));
            }
        }

        public string PinCode
        {
            get => _pinCode;
            set
            {
                _pinCode = value;
                var _ = RaisePropertyChanged(nameof(PinCode));
            }
        }

        public bool StoreCredentials
        {
            get => _storeCredentials;
            set
            {
                _storeCredentials = value;
                // Automatic launch depends on stored credentials, so turning storage off also
                // turns auto-launch off.
                if(!_storeCredentials)
                {
                    IsLaunchAutomatically = false;
                }
                var _ = RaisePropertyChanged(nameof(StoreCredentials));
            }
        }

        public bool DisableStoreCredentials
        {
            get => _disableStoreCredentials;
            set
            {
                _disableStoreCredentials = value;
                RaisePropertyChanged(nameof(DisableStoreCredentials));
            }
        }

        public bool BypassCert
        {
            get => _bypassCert;
            set
            {
                _bypassCert = value;
                var _ = RaisePropertyChanged(nameof(BypassCert));
            }
        }

        /// <summary>
        /// For example, SSUrl "X" gives "X/?ReturnUrl=%2fsafe&amp;sessionToken=".
        /// </summary>
        protected string AlreadyLoggedInUrl => SSUrl + "/" + loginParams;

        /// <summary>
        /// Pushes the current field values into the repository before validating, so the validator
        /// always checks what the user sees.
        /// </summary>
        protected override ValidationResult ValidateModel(IValidation validation)
        {
            _secretServerRepository.Url = SSUrl;
            _secretServerRepository.Name = SSName;
            _secretServerRepository.Domain = Domain;
            _secretServerRepository.PinCode = PinCode;
            _secretServerRepository.AuthType = AuthType;
            _secretServerRepository.UserName = Username;
            _secretServerRepository.TwoFactorAuthType = TwoFactorAuthType;
            _secretServerRepository.StoreCredentialsInLocalStorage = StoreCredentials;

            // Unwraps the SecureString into plain text, because the repository keeps the password
            // as a string.
            _secretServerRepository.Password = new NetworkCredential(string.Empty, SecurePassword).Password;
            _secretServerRepository.IsAutoload = IsLaunchAutomatically;

            var result = validation.Validate(_secretServerRepository);

            // A connection error is reported only when the input rules pass. It replaces the
            // result with a single failure keyed to SecurePassword so it appears at the password
            // field.
            if (result.IsValid && !string.IsNullOrEmpty(_connectionErrorMessage))
            {
                var failures = new System.Collections.Generic.List<ValidationFailure>()
                {
                    new ValidationFailure(nameof(SecurePassword), _connectionErrorMessage)
                };
                result = new ValidationResult(failures);
            }

            return result;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            ConnectCommand.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Re-evaluates the commands on every property change; NotIntercepted lets the change
        /// notification still go out.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        /// <summary>
        /// Closing the dialog is treated like Cancel and answers with Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelConnectAction();
        }

        private async void CancelConnectAction()
        {
            await FinishDialog(new SecretServerConnectDialogResponse
            {
                Result = false
            });
        }

        private string _connectionErrorMessage;

        /// <summary>
        /// The first validation stops a network attempt when the input is invalid.
        /// </summary>
        protected async Task Connect()
        {
            Connecting = true;
            UpdateCommands();

            ForseValidation();
            if (!HasErrors)
            {
                // The wait state is disposed once Connect2 returns, because Connect2 catches its
                // own exceptions.
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await Connect2();
                }

                // The second validation picks up any _connectionErrorMessage that Connect2 set, so
                // a failed connect leaves HasErrors true and the dialog stays open.
                ForseValidation();

                if (!HasErrors)
                {
                    ConnectionCompleted();
                }

                // Cleared so the next validation after the user edits a field does not report an
                // old failure.
                _connectionErrorMessage = null;
            }

            // Connecting is reset on both paths, which re-enables ConnectCommand.
            Connecting = false;
            UpdateCommands();
        }

        protected async void ConnectAction() 
        { 
            switch (AuthType) 
            {
                // Web sign-in only asks the view to reload. Connecting stays true until a later
                // Connect, such as the one started by SetTokenCommand, finishes and resets it.
                case SecretServerAuthType.EmptyValue:
                    {
                        Connecting = true;
                        UpdateCommands();
                        ReloadWebInteraction.Raise(new UpdateCommandsRequest());
                        break;
                    }
                default:
                    {
                        await Connect();
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on a worker thread via Task.Run in Connect2 and records the result in connection
        /// for ConnectionCompleted.
        /// </summary>
        private async Task<ISecretServerConnection> ConnectToSecretServer()
        {
            connection = await _connectionManager.CreateOwnConnection(_secretServerRepository);
            return connection;
        }
        /// <summary>
        /// Derived classes can override this to change what happens after a successful, validated
        /// connection.
        /// </summary>
        protected virtual async void ConnectionCompleted()
        {
            await FinishDialog(new SecretServerConnectDialogResponse
            {
                Result = true,
                Connection = connection
            });
        }

        private async Task Connect2()
        {
            try
            {
                // The connection is created off the calling thread so the dialog stays responsive
                // while it waits.
                await Task.Run(ConnectToSecretServer);
                // Hook for derived classes; it runs only after the connection succeeds and before
                // the storage settings are recomputed.
                UpdateAfterConnection();
                // The settings returned by the server now decide whether credentials may be saved,
                // replacing the value taken from the repository.
                DisableStoreCredentials = !(appSettings.ApplicationMode == ApplicationMode.IMC && connection.ConnectionManagerSettings.AllowSavingSecretServerCredentials);

                // Clears StoreCredentials when saving is disabled; through its setter this also
                // clears IsLaunchAutomatically.
                StoreCredentials &= !DisableStoreCredentials;
            }
            catch (SecretServerLicenseException ex)
            {
                // The message is the localized license text formatted with the exception's
                // expiration date.
                _connectionErrorMessage = string.Format(localization.GetValidationText(ValidationConstants.ValidationError_Lincese), ex.ExpirationDate);
            }
            catch (SecretServerVersionException ex)
            {
                // The message is the localized version text with the exception message inserted.
                _connectionErrorMessage = string.Format(localization.GetValidationText(ValidationConstants.ValidationError_Version), ex.Message);
            }
            catch (ConnectionErrorFromServerException ex)
            {
                connection = null;
                _connectionErrorMessage = ex.Message;
            }
            catch (OperationCanceledException)
            {
                connection = null;
                // Cancellation reports a fixed validation constant instead of an exception
                // message.
                _connectionErrorMessage = ValidationConstants.ValidationError_String;
            }
            catch (Exception ex)
            {
                connection = null;
                // The full exception goes to the log, while the user sees only its message and a
                // prompt to refresh.
                log.Error($"Unexpected error while connecting to SecretServer: {ex}");
                _connectionErrorMessage = $"Unexpected error while connecting.  Please refresh.\nMessage = {ex.Message}";
            }
        }

        /// <summary>
        /// Empty by default; derived classes put post-connection updates here.
        /// </summary>
        protected virtual void UpdateAfterConnection()
        {

        }

    }
}
