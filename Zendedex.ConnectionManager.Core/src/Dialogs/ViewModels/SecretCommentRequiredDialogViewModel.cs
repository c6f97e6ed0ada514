/*
 * A dialog view model that collects a comment and, when ticket systems are offered, a ticket
 * number before it unlocks a restricted secret. Prepare copies the request into its state and
 * selects the first ticket system. The property setters recompute the asterisked required-field
 * labels through ValidateAndSetFieldNames. Every property change also refreshes SaveCommand's
 * enabled state through InterceptRaisePropertyChanged. Saving calls the data provider inside an
 * app wait state and stores any rejection in errorMessage. ValidateModel turns that message into
 * HasErrors, and the dialog only finishes with the secret data when no error is set.
 */
using AutoMapper;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// Represents the view model to be used by the unlock secret dialog
    /// </summary>
    public class SecretCommentRequiredDialogViewModel : DialogWithValidationViewModelBase<UnlockSecretRequest, UnlockSecretResponse>
    {
        private string email;
        private string comment;
        private string secretName;
        private bool isBusy;
        private readonly IMvxLog logger;
        private string reasonFieldName;
        private bool isCheckoutRequired;
        private string ticketSystemField;
        private SecretServerSecret secret;
        private TicketSystem ticketSystem;
        private string errorMessage;
        private ISecretServerDataProvider secretServerGateway;
        /// <summary>
        /// Stays empty until Prepare loads the localized reason label, so labels built before then
        /// carry only an asterisk.
        /// </summary>
        private string reasonLabel = "";
        private string ticketSystemFieldName = "";

        public SecretCommentRequiredDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IValidation validation, IMapper mapper, IAppWaitStateManager appWaitStateManager, IMvxLogProvider logProvider) :
            base(navigationService, localization, validation, appWaitStateManager)
        {
            logger = logProvider.GetLogFor<SecretCommentRequiredDialogViewModel>();
            this.SaveCommand = new MvxCommand(SaveCommandAction, SaveCommandCanExecute);
            this.CancelCommand = new MvxCommand(CancelCommandAction);
        }

        public IMvxCommand SaveCommand { get; set; }
        public IMvxCommand CancelCommand { get; set; }
        public bool IsTicketSystemRequired { get; set; }
        public MvxObservableCollection<TicketSystem> TicketSystems { get; set; }

        public string SecretName
        {
            get => secretName;
            set
            {
                secretName = value;
                RaisePropertyChanged(() => SecretName);
            }

        }
        public string Email
        {
            get => email;
            set
            {
                email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public TicketSystem SelectedTicketSystem
        {
            get => ticketSystem;
            set
            {
                ticketSystem = value;
                RaisePropertyChanged(() => SelectedTicketSystem);

                // For the Optional case the labels depend on both inputs, so
                // ValidateAndSetFieldNames sets them itself; every other option is handled below.
                // A null value maps to No, which stars the reason label and leaves the ticket
                // label unchanged.
                var forceRequireTicketSystem = ValidateAndSetFieldNames();

                if (forceRequireTicketSystem != ForceRequireTicketSystemOptions.Optional)
                {
                    if (value != null)
                        TicketSystemFieldName = value.DisplayMessage + (forceRequireTicketSystem != ForceRequireTicketSystemOptions.No ? "*" : string.Empty);
                    ReasonFieldName = reasonLabel + (forceRequireTicketSystem != ForceRequireTicketSystemOptions.TicketNumber ? "*" : string.Empty);
                }
            }
        }

        public string TicketSystemFieldName
        {
            get => ticketSystemFieldName;
            set
            {
                ticketSystemFieldName = value;
                RaisePropertyChanged(() => TicketSystemFieldName);
            }
        }

        public string TicketSystemField
        {
            get => ticketSystemField;
            set
            {
                ticketSystemField = value;
                RaisePropertyChanged(() => TicketSystemField);
                // Re-run so that Optional labels follow whether the ticket number is filled.
                ValidateAndSetFieldNames();
            }
        }

        public string ReasonFieldName
        {
            get => reasonFieldName;
            set
            {
                reasonFieldName = value;
                RaisePropertyChanged(() => ReasonFieldName);
            }
        }

        public bool IsCheckoutRequired
        {
            get => isCheckoutRequired;
            set
            {
                isCheckoutRequired = value;
                var t = RaisePropertyChanged(() => IsCheckoutRequired);
            }
        }
        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string Comment
        {
            get => comment;
            set
            {
                comment = value;
                var t = RaisePropertyChanged(() => Comment);

                // Re-run so that Optional labels follow whether the comment is filled.
                ValidateAndSetFieldNames();
            }
        }

        /// <summary>
        /// Prepares the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public override void Prepare(UnlockSecretRequest request)
        {
            base.Prepare();
            secret = request.Secret;
            // This writes the field directly, so no SecretName change notification is raised here.
            secretName = secret.Name;
            Email = request.User.Email;
            secretServerGateway = request.DataProvider;
            // Null-conditional Length compared with 0 is false for a null array, so a missing or
            // empty list means no ticket system.
            IsTicketSystemRequired = request.TicketSystems?.Length > 0;
            TicketSystems = IsTicketSystemRequired ? new MvxObservableCollection<TicketSystem>(request.TicketSystems) : null;
            // This must be set before SelectedTicketSystem is assigned, because that setter
            // appends asterisks to reasonLabel.
            reasonLabel = localization.GetText("SecretWithRequiredCommentView", "TicketSystemField");
            // Assigning through the setter runs the required-field label logic for the initial
            // selection, or for null when there are no ticket systems.
            SelectedTicketSystem = TicketSystems?.FirstOrDefault();
            var t = RaisePropertyChanged(() => SelectedTicketSystem);
            IsCheckoutRequired = request.IsCheckoutRequired;
        }

        protected override void CloseDialogAction()
        {
            // Closing the dialog any other way is reported the same as cancelling: Result false
            // and no secret data.
            CancelCommandAction();
        }
        /// <summary>
        /// Validates the model.
        /// </summary>
        /// <param name="validation">The validation.</param>
        /// <returns>ValidationResult</returns>
        protected override ValidationResult ValidateModel(IValidation validation)
        {
            var result = new ValidationResult();
            // The only error source is errorMessage, set by PerformUnlockAsync. It becomes a
            // single failure with an empty property name, so it is not tied to one field.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                var list = new List<ValidationFailure>
                {
                    new ValidationFailure("", errorMessage)
                };
                result = new ValidationResult(list);
                HasErrors = true;
            }
            else
            {
                HasErrors = false;
            }
            return result;
        }

        /// <summary>
        /// Cancels the dialog.
        /// </summary>
        private async void CancelCommandAction()
        {
            await FinishDialog(new UnlockSecretResponse { Result = false });
        }

        /// <summary>
        /// Saves the command action.
        /// </summary>
        private async void SaveCommandAction()
        {
            // While isBusy is true, SaveCommandCanExecute returns false, so the command cannot be
            // started again during the request.
            isBusy = true;
            UpdateCommands();

            SecretData secretData = null;

            // The wait state is disposed as soon as the unlock call returns, before validation
            // runs.
            using (AppWaitState appWaitState = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                secretData = await PerformUnlockAsync();

            }

            ForseValidation();

            //validate at the server result of the Comment Required settings:
            if (!HasErrors)
            {
                await FinishDialog(new UnlockSecretResponse { Result = true, SecretData = secretData });
                // Cleared after finishing so that a later validation of this instance does not
                // report a stale message.
                errorMessage = null;
            }

            isBusy = false;
            UpdateCommands();
        }
        private async Task<SecretData> PerformUnlockAsync()
        {
            SecretData secretData = null;
            // Reset at the start of every attempt, so a previous rejection does not block a retry
            // that succeeds.
            errorMessage = string.Empty;
            var restrictSecret = new RestrictSecret
            {
                SecretId = secret.Id,
                Comment = Comment,
                TicketSystemId = SelectedTicketSystem?.Id,
                TicketNumber = TicketSystemField,
                ForseCheckout = IsCheckoutRequired
            };
            try
            {
                secretData = await secretServerGateway.GetRestrictedSecretData(restrictSecret);

                // Only these two errors keep the dialog open. Any other AccessSecretError value
                // still finishes the dialog, and the returned secretData carries it to the caller.
                if (secretData.AccessSecretError == AccessSecretError.CommentRequired ||
                    secretData.AccessSecretError == AccessSecretError.TicketNumberRequired)
                {
                    if (!string.IsNullOrWhiteSpace(secretData.ErrorMessage))
                        errorMessage = secretData.ErrorMessage;
                    else
                        errorMessage = string.Format(TextSource.GetText("CommentRequired", secretData.AccessSecretError.ToString()));
                }

            }
            catch (Exception ex)
            {
                // The exception text becomes the validation error, and secretData stays null.
                errorMessage = ex.Message;
                logger.Error($"Get Restricted Secret Data Exception: {ex}");
            }
            return secretData;
        }

        private bool SaveCommandCanExecute()
        {
            if (isBusy)
                return false;
            var ticketNumberValid = !string.IsNullOrWhiteSpace(TicketSystemField);
            var commentValid = !string.IsNullOrWhiteSpace(Comment);
            // With no ticket system selected, only the comment is required.
            var forceRequireTicketSystem = SelectedTicketSystem?.ForceRequireTicketNumber ?? ForceRequireTicketSystemOptions.No;

            switch (forceRequireTicketSystem)
            {
                case ForceRequireTicketSystemOptions.TicketNumber:
                    return ticketNumberValid;
                case ForceRequireTicketSystemOptions.No:
                    return commentValid;
                case ForceRequireTicketSystemOptions.Required:
                    return ticketNumberValid && commentValid;
            }
            // Reached for Optional and any unlisted option: either a ticket number or a comment
            // enables Save.
            return ticketNumberValid || commentValid;

        }

        private ForceRequireTicketSystemOptions ValidateAndSetFieldNames()
        {
            var forceRequireTicketSystem = ticketSystem?.ForceRequireTicketNumber ?? ForceRequireTicketSystemOptions.No;
            if (forceRequireTicketSystem == ForceRequireTicketSystemOptions.Optional)
            {
                var ticketNumberValid = !string.IsNullOrWhiteSpace(TicketSystemField);
                var commentValid = !string.IsNullOrWhiteSpace(Comment);

                // A field loses its asterisk only when the other field is filled and this one is
                // empty. For example, with comment "x" and no ticket, the ticket label is
                // unstarred and the reason label keeps its star. When both are empty or both are
                // filled, both labels are starred.
                TicketSystemFieldName = ticketSystem.DisplayMessage + (!ticketNumberValid && commentValid ? string.Empty : "*");
                ReasonFieldName = reasonLabel + (!commentValid && ticketNumberValid ? string.Empty : "*");
            }
            // The option is returned so that the SelectedTicketSystem setter can label the
            // non-Optional cases.
            return forceRequireTicketSystem;
        }


        /// <summary>
        /// Updates the commands.
        /// </summary>
        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            this.SaveCommand.RaiseCanExecuteChanged();
        }
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            // Any property change, including the comment, ticket number or selection, re-evaluates
            // SaveCommandCanExecute. Returning NotIntercepted lets the notification continue as
            // normal.
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
