/*
 * Unlocks an encrypted local storage file with a password typed into a dialog, then closes the
 * dialog with a response telling the caller whether storage was loaded or a new one should be
 * created. Prepare must supply the file name before Start runs. Start loads the file off the UI
 * thread, judges success by ValidateModel, and on repeated failures locks login for a countdown
 * that grows with each failure. An interlocked busy flag stops overlapping Start runs. Exit,
 * CreateNewLocalStorage and a SigninCanceledMessage each finish the dialog, and the first two also
 * cancel a running countdown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// Login dialog view model
    /// </summary>
    public class LoginLocalStorageDialogViewModel : DialogWithValidationViewModelBase<LoginLocalStorageDialogRequest, LoginLocalStorageDialogResponse>
    {
        /// <summary>
        /// Milliseconds per countdown tick, so the shown remaining time drops by one each second.
        /// </summary>
        private const int BlinkInterval = 1000;
        /// <summary>
        /// Login locks only once more than this many failures have been counted, which first
        /// happens on the fourth failure.
        /// </summary>
        private const int MaxLoginAttemptsCount = 2;
        private const int LoginDisableIntervalMax = 25000;
        private const int LoginDisableIntervalStep = 5000;

        private string _loadFilePath;
        private bool _isLoginDisabled;
        private readonly IMvxLog _logger;
        /// <summary>
        /// Holds 0 or 1 and is read and written through Interlocked so that only one Start runs at
        /// a time.
        /// </summary>
        private volatile int _isBusy;
        /// <summary>
        /// Error text saved before a lockout, because the countdown overwrites ErrorMessage and the
        /// text must be restored afterwards.
        /// </summary>
        private string _currentErrorMessage;
        private SecureString _securePassword;
        private ILocalStorageFacade _localStorageFacade;
        /// <summary>
        /// Holding the token keeps the messenger subscription alive for the life of the view model.
        /// </summary>
        private readonly MvxSubscriptionToken _signinCanceledToken;
        private int _loginCounter = 0;
        private int _disableInterval = 0;
        /// <summary>
        /// Cancels only the lockout countdown in Start, and is never recreated.
        /// </summary>
        private CancellationTokenSource _cancellationSource = new CancellationTokenSource();

        public LoginLocalStorageDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalStorageFacade localStorage,
            ILocalization localization,
            IValidation validation,
            IAppWaitStateManager appWaitStateManager, 
            IMvxLogProvider logProvider,
            IAppSettings appSettings,
            IMvxMessenger messenger
            )
            : base(navigationService, localization, validation, appWaitStateManager)

        {
            _localStorageFacade = localStorage;
            _logger = logProvider.GetLogFor<LoginLocalStorageDialogViewModel>();

            // A cancel button is shown unless the app runs in Thin mode, and Exit asks for
            // confirmation only when there is no cancel button.
            HasCancelButton = (appSettings.ApplicationMode != Common.Constants.ApplicationMode.Thin);
            ClearPasswordBoxInteraction = new MvxInteraction();

            //Setup commands
            StartCommand = new MvxCommand(Start, CanStart);
            ExitCommand = new MvxCommand(Exit);
            UpdateSecurePasswordCommand = new MvxCommand<SecureString>(UpdateSecurePassword);
            CreateNewLocalStorageCommand = new MvxCommand(CreateNewLocalStorage);

            // An outside sign-in cancel closes the dialog on the main thread as a failed login.
            _signinCanceledToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(async m =>
            {
                await FinishDialog(new LoginLocalStorageDialogResponse
                {
                    NeedCreateLocalStorage = false,
                    Result = false
                });
            });

        }

        /// <summary>
        /// Command to start local stoarge
        /// </summary>
        public IMvxCommand StartCommand { get; private set; }

        /// <summary>
        /// Password updated command
        /// </summary>
        public IMvxCommand UpdateSecurePasswordCommand { get; private set; }

        /// <summary>
        /// Exit command
        /// </summary>
        public IMvxCommand ExitCommand { get; private set; }

        public IMvxCommand CreateNewLocalStorageCommand { get; private set; }

        public MvxInteraction ClearPasswordBoxInteraction { get; private set; }
        public bool HasCancelButton { get; private set; }

        private void UpdateSecurePassword(SecureString value)
        {
            SecurePassword = value;
        }

        public bool IsLoginDisabled
        {
            get => _isLoginDisabled;
            set
            {
                _isLoginDisabled = value;
                RaisePropertyChanged(() => IsLoginDisabled);
            }
        }

        /// <summary>
        /// Secure password
        /// </summary>
        public string Password
        {
            // The getter returns an empty string so a binding never reads the password back as
            // plain text. Written values are kept only as a SecureString.
            get { return ""; }
            set { this.SecurePassword = value.ToSecureString(); }
        }

        /// <summary>
        /// Secure password
        /// </summary>
        public SecureString SecurePassword
        {
            get => _securePassword;
            set
            {
                _securePassword = value;

                // Each change passes through InterceptRaisePropertyChanged, so StartCommand
                // rechecks CanStart as the password is typed.
                _ = base.RaisePropertyChanged(() => SecurePassword);
            }
        }

        public bool CanStart()
        {
            // CompareExchange with 0 and 0 is an atomic read of the busy flag. A null password
            // gives a null comparison, which is false.
            return SecurePassword?.Length > 0 && 1 != Interlocked.CompareExchange(ref _isBusy, 0, 0) && !IsLoginDisabled;
        }

        /// <summary>
        /// Start the logon process
        /// </summary>
        private async void Start()
        {
            // Atomically moves the flag from 0 to 1 and returns if another Start already holds it.
            if (1 == Interlocked.CompareExchange(ref _isBusy, 1, 0)) return;

            UpdateCommands();

            // LoadLocalStorage swallows load errors, so success or failure is judged only by the
            // validation that follows.
            await LoadLocalStorage();

            ForseValidation();

            if (!HasErrors)
            {
                await FinishDialog(new LoginLocalStorageDialogResponse { NeedCreateLocalStorage = false, Result = true });
            }
            else
            {
                ClearPasswordBoxInteraction.Raise();

                // The interval is passed by ref, so each lockout starts from the length reached by
                // the last one.
                if (ProcessLoginFailures(ref _disableInterval))
                {
                    try
                    {
                        // With a 10000 ms interval this shows 10, 9 and so on down to 1, one value
                        // per second.
                        for (int i = _disableInterval; i > 0; i -= BlinkInterval)
                        {
                            ErrorMessage = string.Format(TextSource.GetText("login_dialog.validation.error.login_blocked_fmt"), _currentErrorMessage, i / BlinkInterval);
                            await Task.Delay(BlinkInterval, _cancellationSource.Token);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancel means Exit or CreateNewLocalStorage is closing the dialog, so
                        // the busy flag and lockout state are left as they are.
                        return;
                    }


                    // The flag is cleared first so that UpdateCommands inside
                    // ResetLoginDisableState can enable Start again.
                    Interlocked.CompareExchange(ref _isBusy, 0, 1);
                    ResetLoginDisableState();
                    return;

                }
            }
            Interlocked.CompareExchange(ref _isBusy, 0, 1);
        }

        /// <summary>
        /// Trace from a zero counter: failures one to three only save the error, the fourth sets
        /// the interval to 5000, and later failures add 5000 each up to 25000, where it stays. The
        /// counter is never reset.
        /// </summary>
        private bool ProcessLoginFailures(ref int disableInterval)
        {
            bool raisedUp = false;

            if (_loginCounter > MaxLoginAttemptsCount)
            {
                if (disableInterval < LoginDisableIntervalMax)
                {
                    disableInterval = disableInterval + LoginDisableIntervalStep;
                }

                IsLoginDisabled = true;
                raisedUp = true;
            }
            else
            {
                // The error is saved only before any lockout, because during one ErrorMessage
                // holds countdown text.
                _currentErrorMessage = ErrorMessage;
            }

            _loginCounter++;
            return raisedUp;
        }

        private void ResetLoginDisableState()
        {
            IsLoginDisabled = false;
            ErrorMessage = _currentErrorMessage;
            UpdateCommands();
        }




        /// <summary>
        /// Exit
        /// </summary>
        private async void Exit()
        {
            // With a cancel button shown, exit needs no confirmation.
            var confirmationDialogResponse = HasCancelButton;

            if (!confirmationDialogResponse)
            {
                confirmationDialogResponse = (bool)await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest,
                    NotificationResponse>(new ConfirmationRequest("notification.localstorage.login.cancel"));
            }

            if (confirmationDialogResponse)
            {
                // Stops a running countdown so a waiting Start returns instead of re-enabling
                // login.
                _cancellationSource.Cancel();
                await FinishDialog(new LoginLocalStorageDialogResponse
                {
                    NeedCreateLocalStorage = false,
                    Result = false
                });
            }
        }

        public override void Prepare(LoginLocalStorageDialogRequest request)
        {
            base.Prepare(request);
            // Start later loads this path, so Prepare has to run first.
            _loadFilePath = request.FileName;
        }

        private async void CreateNewLocalStorage()
        {
            var confirmationDialogResponse = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest,
                NotificationResponse>(new ConfirmationRequest("notification.localstorage.deleteall"));

            // After confirmation the caller receives NeedCreateLocalStorage true and decides what
            // to do with the storage.
            if ((bool)confirmationDialogResponse)
            {
                _cancellationSource.Cancel();
                await FinishDialog(new LoginLocalStorageDialogResponse
                {
                    NeedCreateLocalStorage = true,
                    Result = false
                });
            }
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            // The result depends only on whether storage is loaded. Any load failure, whatever its
            // cause, is reported as an incorrect password on Password.
            if (_localStorageFacade.IsLocalStorageLoaded)//anytime we are logged in our validation does not need to execute
            {
                return new ValidationResult();
            }

            return new ValidationResult(new List<ValidationFailure>
            {
                new ValidationFailure(nameof(Password), TextSource.GetText("login_dialog.validation.error.incorrect_password"))
            });
        }
       
        /// <summary>
        /// Load localstorage file
        /// </summary>
        private async Task LoadLocalStorage()
        {
            try
            {
                await Task.Run(async () =>
                {
                    // NetworkCredential turns the SecureString into a plain string for
                    // LoadEncrypted. Task.Run keeps the load off the UI thread.
                    await _localStorageFacade.LoadEncrypted(_loadFilePath, new System.Net.NetworkCredential(string.Empty, SecurePassword).Password);
                });
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so Start goes on to validation.
                _logger.Error($"Loading Local Storage Failed: {ex}");
            }
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            StartCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every property change refreshes the commands, and NotIntercepted lets the notification
        /// go on as normal.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        /// <summary>
        /// Closing the dialog window goes through the same path as the Exit command, including its
        /// confirmation.
        /// </summary>
        protected override void CloseDialogAction() => Exit();
    }
}
