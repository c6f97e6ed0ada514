/*
 * Adds INotifyDataErrorInfo validation to dialog view models. ForseValidation asks the derived
 * class to validate through ValidateModel, passing the injected IValidation.
 * ProcessValidationResult then keeps only the first failure, as both ErrorMessage and the single
 * entry in errors. It raises ErrorsChanged for every property that had an error before or has one
 * now, so views can clear stale markers. Finally UpdateCommands lets views refresh command state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Navigation;
using FluentValidation.Results;
using FluentValidation;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public abstract class DialogWithValidationViewModelBase<TRequest, TResponse> : DialogViewModelBase<TRequest, TResponse>, INotifyDataErrorInfo
    {
        private string errorMessage;
        private bool hasErrors;
        /// <summary>
        /// Maps a property name to its messages; after any validation it holds at most one key with
        /// one message.
        /// </summary>
        protected Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        private readonly IValidation validation;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected abstract ValidationResult ValidateModel(IValidation validation);

        public DialogWithValidationViewModelBase(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IAppWaitStateManager appWaitStateManager)
            : base(navigationService, localization, appWaitStateManager)
        {
            this.validation = validation;
        }

        public bool HasErrors
        {
            get { return hasErrors; }
            set
            {
                hasErrors = value;
                RaisePropertyChanged(nameof(HasErrors));
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                this.errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty property name returns an empty sequence, so no object-level errors
            // are ever reported; a property without errors also returns an empty sequence.
            return !string.IsNullOrEmpty(propertyName) && errors.TryGetValue(propertyName, out var propertyErrors) ? propertyErrors : Enumerable.Empty<string>();
        }

        protected virtual void ForseValidation()
        {
            var result = ValidateModel(validation);

            ProcessValidationResult(result);

            UpdateCommands();
        }

        protected virtual void ProcessValidationResult(ValidationResult result)
        {
            // Old keys are captured before errors is replaced, so properties whose errors have
            // just cleared still get an ErrorsChanged notification.
            var errorsBefore = new HashSet<string>(errors.Keys);

            if (!result.IsValid)
            {
                // Only the first failure is used; if Host and Port both fail, only the first one
                // listed is shown until it is fixed.
                ErrorMessage = result.Errors[0].ErrorMessage;
                errors = new Dictionary<string, List<string>>()
                {
                    {
                        result.Errors[0].PropertyName,
                        new List<string>() { ErrorMessage }
                    }
                };

                // Merges the new key into the previous keys so one notification loop covers both.
                foreach (var errorsKey in errors.Keys)
                {
                    if (!errorsBefore.Contains(errorsKey))
                        errorsBefore.Add(errorsKey);
                }
            }
            else
            {
                errors = new Dictionary<string, List<string>>();
                ErrorMessage = null;
            }

            // Set after errors and ErrorMessage are updated, so HasErrors change handlers see the
            // new state.
            HasErrors = !result.IsValid;

            // With no subscribers the notification loop is skipped entirely.
            if (ErrorsChanged != null)
            {
                foreach (var propertyName in errorsBefore)
                {
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                }
            }
        }
    }
}
