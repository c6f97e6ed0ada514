/*
 * View model for a dialog that unlocks a double-locked secret. Prepare must run first: it stores
 * the secret and the data provider from the request. The password arrives as a SecureString
 * through SetPasswordCommand or the Password setter. Each property change re-checks whether
 * ContinueCommand can run. Continue sends the secret id and the plain password to the provider
 * while a wait state is active, and turns some access error codes or any exception into a
 * validation error. On success the dialog closes with the secret data and the password.
 */
using System.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Models;
using global::Zendedex.ConnectionManager.Common.Models;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    using Constants = Zendedex.ConnectionManager.Core.Constants.SecretAccessTextKeys;

    public class SecretDoubleLockAccessDialogViewModel : DialogWithValidationViewModelBase<UnlockSecretRequest, UnlockSecretResponse>
    {
        private readonly IMvxLog _logger;
        /// <summary>
        /// Set only in Prepare, so it is null if Continue runs before Prepare.
        /// </summary>
        private ISecretServerDataProvider _dataProvider;
        private SecretServerSecret _secret;
        /// <summary>
        /// Holds the last error text for ValidateModel. It is set to empty before each request and
        /// to null after a successful finish.
        /// </summary>
        private string _requestError;
        private SecureString _secureString;
        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }
        public IMvxCommand ContinueCommand { get; set; }
        public IMvxCommand CancelCommand { get; set; }
        public MvxObservableCollection<TicketSystem> TicketSystems { get; set; }

        public SecretDoubleLockAccessDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IMapper mapper,
            IAppWaitStateManager appWaitStateManager, IMvxLogProvider logProvider)
            : base(navigationService, localization, validation, appWaitStateManager)
        {
            _logger = logProvider.GetLogFor<SecretDoubleLockAccessDialogViewModel>();

            // Continue is enabled only when the password, converted back to plain text, has some
            // non-whitespace characters.
            ContinueCommand = new MvxCommand(ContinueToSecret,
                () => !string.IsNullOrWhiteSpace(new NetworkCredential(string.Empty, SecurePassword).Password));
            CancelCommand = new MvxCommand(CancelDialog);

            SetPasswordCommand = new MvxCommand<SecureString>((secureString) =>
            {
                SecurePassword = secureString;
            });
        }

        private SecureString SecurePassword
        {
            get => _secureString;
            set
            {
                _secureString = value;
                RaisePropertyChanged("SecurePassword");

            }
        }

        public string Password
        {
            // The getter always returns an empty string, so bindings never read the entered text
            // back. Only the setter passes the value on, as a SecureString.
            get => "";
            set => SecurePassword = value.ToSecureString();
        }

        public override void Prepare(UnlockSecretRequest request)
        {
            base.Prepare();

            _secret = request.Secret;
            _dataProvider = request.DataProvider;
        }

        /// <summary>
        /// Closing through the base class gives the same false result as Cancel.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelDialog();
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            var result = new ValidationResult();
            // A non-empty error becomes one failure with an empty property name. Null or empty
            // gives an empty result and clears HasErrors.
            if (!string.IsNullOrEmpty(_requestError))
            {
                var items = new List<ValidationFailure>() { new ValidationFailure("", _requestError) };
                result = new ValidationResult(items);
                HasErrors = true;
            }
            else
            {
                HasErrors = false;
            }

            return result;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            ContinueCommand.RaiseCanExecuteChanged();
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Every property change, including SecurePassword, re-evaluates ContinueCommand.
            // NotIntercepted lets the change notification still go out.
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        private async void CancelDialog()
        {
            await FinishDialog(new UnlockSecretResponse { Result = false });
        }

        private async void ContinueToSecret()
        {
            SecretData secretData = null;

            // The wait state is disposed once the fetch returns, so the busy state ends before
            // validation runs.
            using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                secretData = await AccessSecretWithDoubleLockFlag();
            }

            ForseValidation();
            // HasErrors comes from ValidateModel's check of _requestError. On failure the dialog
            // stays open and shows the error.
            if (!HasErrors)
            {
                await FinishDialog(
                    new UnlockSecretResponse { Result = true, SecretData = secretData, Password = SecurePassword });
                // Cleared after finishing so a stale message is not reported again.
                _requestError = null;
            }
        }

        private async Task<SecretData> AccessSecretWithDoubleLockFlag()
        {
            SecretData secretData = null;
            // Resetting here drops any error left from an earlier attempt.
            _requestError = string.Empty;

            var restrictedSecret = new RestrictSecret
            {
                SecretId = _secret.Id,
                DoubleLockPassword = new NetworkCredential(string.Empty, SecurePassword).Password
            };

            try
            {
                secretData = await _dataProvider.GetRestrictedSecretData(restrictedSecret);
                // Only these three codes count as failures. Any other code is returned as a
                // success.
                if (secretData.AccessSecretError == AccessSecretError.PasswordWrongAndSecretEmpty ||
                    secretData.AccessSecretError == AccessSecretError.PasswordNotProvidedAndSecretEmpty ||
                    secretData.AccessSecretError == AccessSecretError.SecretEmpty)
                {
                    // A server-supplied message is preferred. Otherwise a localized text is
                    // formatted with the enum name, for example "SecretEmpty".
                    if (!string.IsNullOrWhiteSpace(secretData.ErrorMessage))
                    {
                        _requestError = secretData.ErrorMessage;
                    }
                    else
                    {
                        _requestError = string.Format(TextSource.GetText(Constants.AccessSecretError,
                            secretData.AccessSecretError.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"An unexpected error occurred when accessing secret. Exception: {ex}");
                // The exception message is shown to the user, and secretData stays null.
                _requestError = ex.Message;
            }

            return secretData;
        }
    }
}
