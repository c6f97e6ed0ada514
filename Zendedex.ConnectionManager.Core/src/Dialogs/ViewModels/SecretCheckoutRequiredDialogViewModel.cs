/*
 * Shows a dialog that checks out a secret through the data provider passed in with the request,
 * and hands the resulting secret data back to the caller. Prepare must run first, because it
 * stores the secret and the provider. Submit runs the checkout inside an app wait state and stores
 * any error text in validationResult. It then forces validation, which turns that text into a
 * failure. An error keeps the dialog open; otherwise the dialog finishes with Result true, while
 * cancel or close finishes with Result false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using FluentValidation.Results;
using Zendedex.ConnectionManager.Common.Interfaces;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Localization;
using AutoMapper;
using AutoMapper.Configuration;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.Common.Models;
using MvvmCross.Logging;
using System.ComponentModel;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    using Constants = Zendedex.ConnectionManager.Core.Constants.SecretAccessTextKeys;

    public class SecretCheckoutRequiredDialogViewModel : DialogWithValidationViewModelBase<UnlockSecretRequest, UnlockSecretResponse>
    {	
        /// <summary>
        /// While true, CanSubmitCommandAction disables SubmitCommand, so a second submit cannot
        /// start during a running checkout.
        /// </summary>
        bool busy;
        readonly IMvxLog log;

        SecretServerSecret secret;
        /// <summary>
        /// Null or empty means no error; any other text becomes the dialog's single validation
        /// failure.
        /// </summary>
        string validationResult;
        ISecretServerDataProvider _dataProvider;

        public SecretCheckoutRequiredDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation,IMapper mapper, IAppWaitStateManager appWaitStateManager, IMvxLogProvider logProvider)
            : base(navigationService, localization, validation, appWaitStateManager)
        {
            this.log = logProvider.GetLogFor<SecretAccessRequestDialogViewModel>();
            SubmitCommand = new MvxCommand(SubmitCommandAction, CanSubmitCommandAction);
            CancelCommand = new MvxCommand(CancelCommandAction);
        }

        public IMvxCommand SubmitCommand { get; set; }
        public IMvxCommand CancelCommand { get; set; }

        private async void CancelCommandAction()
        {
            await FinishDialog(new UnlockSecretResponse
            {
                Result = false
            });
        }

        async void SubmitCommandAction()
        {
            // Busy is set and commands refreshed before the first await, so the submit button
            // disables right away.
            busy = true;
            UpdateCommands();

            SecretData result = null;
            using (var wait = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                result = await SubmitUnlock();
            }
            // validation runs outside the wait state because it may show a popup alongside it
            ForseValidation();
            // ValidateModel sets HasErrors; clearing busy here re-enables submit so the user can
            // retry or cancel.
            if (HasErrors)
            {
                busy = false;
                UpdateCommands();
                return;
            }
            await FinishDialog(new UnlockSecretResponse
            {
                Result = true,
                SecretData = result
            });
            
            // Clears the error text so a reused instance starts without a stale failure.
            validationResult = null;
            busy = false;
            UpdateCommands();
        }

        async Task<SecretData> SubmitUnlock()
        {
            SecretData result = null;
            // Reset to empty so an error from an earlier attempt does not survive a successful
            // one.
            validationResult = string.Empty;

            try
            {
                result = await _dataProvider.CheckoutSecret(secret);

                // Only these two codes become errors; any other code falls through, and the dialog
                // finishes with Result true carrying that SecretData.
                if (result.AccessSecretError == AccessSecretError.RequestApprovalPending ||
                    result.AccessSecretError == AccessSecretError.PasswordRequestAccessDenied)
                {
                    if(!string.IsNullOrWhiteSpace(result.ErrorMessage))
                    {
                        validationResult = result.ErrorMessage;
                    }
                    else
                    {
                        // The key joins the passphrase key constant, a dot and the enum name, e.g.
                        // the constant followed by ".RequestApprovalPending".
                        validationResult = string.Format(TextSource.GetText($"{Constants.LocalizedValidationKeyPassphrase}.{result.AccessSecretError.ToString()}"));
                    }
                }
            }
            catch (Exception ex)
            {
                // Result stays null here, but the non-empty message makes validation fail, so the
                // dialog does not finish with null data.
                validationResult = ex.Message;
                log.Error($"Failed authentication failure: {ex}");
            }
           
            return result;
        }

        bool CanSubmitCommandAction()
        {
            return !busy;
        }

        /// <summary>
        /// Must run before submit; SubmitUnlock reads both stored fields.
        /// </summary>
        public override void Prepare(UnlockSecretRequest request)
        {
            base.Prepare();
            secret = request.Secret;
            _dataProvider = request.DataProvider;
        }

        /// <summary>
        /// Closing the window counts as a cancel and reports Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommandAction();
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            var result = new ValidationResult();
            if (!String.IsNullOrEmpty(validationResult))
            {
                List<ValidationFailure> validations = new List<ValidationFailure>()
                {
                    new ValidationFailure("", this.validationResult),
                };
                // The empty property name makes this a model-level error rather than one tied to a
                // field.
                result = new ValidationResult(validations);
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
            SubmitCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Every property change re-evaluates command state; NotIntercepted lets the change
        /// notification still go out.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
