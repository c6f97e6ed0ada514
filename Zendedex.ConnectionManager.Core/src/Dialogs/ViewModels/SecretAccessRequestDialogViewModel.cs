/*
 * Drives a dialog that asks a secret server for time-limited access to one secret and returns an
 * UnlockSecretResponse to its caller. Prepare must run first: it stores the secret and the data
 * provider, sets a start time of now in UTC and picks the first ticket system. Start and end times
 * are kept in UTC and copied into local-time properties for display. The selected ticket system's
 * ForceRequireTicketNumber option decides both which field labels get a " *" marker and what
 * CanSubmit accepts. A failed request leaves its message in _exMessage, and ValidateModel turns
 * that message into a validation error that keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Models;
using MvvmCross.Logging;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// The end time follows the chosen TimeRange unless it is Custom, and the start time can never
    /// fall before the current UTC time.
    /// </summary>
    public class SecretAccessRequestDialogViewModel : DialogWithValidationViewModelBase<UnlockSecretRequest,UnlockSecretResponse>
    {
        private string _email;
        private string _comment;
        private string _secretName;
        /// <summary>
        /// True while a request is running, so that CanSubmit turns Submit off and it cannot be
        /// sent twice.
        /// </summary>
        private bool _submitting;
        private TimeRange _timerange;
        private readonly IMvxLog _logger;
        private DateTime _endDateTime;
        private DateTime _startDateTime;
        /// <summary>
        /// Last error from the data provider or from an exception; null or empty means no error.
        /// </summary>
        private string _exMessage;
        private string _ticketSystemField;
        private DateTime _startDateTimeLocal;
        private DateTime _endDateTimeLocal;
        private DateTime _currentServerTime;
        private SecretServerSecret _secret;
        private TicketSystem _selectedTicketSystem;
        private string _reasonFieldName;
        /// <summary>
        /// Localized reason label without the required marker, filled in Prepare before any label
        /// is built from it.
        /// </summary>
        private string _reasonFieldNameBase = "";
        private string _ticketSystemFieldName = "";
        private ISecretServerDataProvider _dataProvider;

        public SecretAccessRequestDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IMapper mapper,
            IAppWaitStateManager appWaitStateManager,
            IMvxLogProvider logProvider) : base(navigationService,localization,validation,appWaitStateManager)
        {
            _logger = logProvider.GetLogFor<SecretAccessRequestDialogViewModel>();
            // Submit is enabled only while CanSubmit is true; InterceptRaisePropertyChanged
            // re-checks it after every property change.
            SubmitCommand = new MvxCommand(() => SubmitCommandAction(), CanSubmit);
            CancelCommand = new MvxCommand(() => CancelCommandAction());
        }

        public IMvxCommand SubmitCommand { get; set; }

        public IMvxCommand CancelCommand { get; set; }

        public bool IsTicketSystemRequired { get; set; }

        public MvxObservableCollection<TicketSystem> TicketSystems { get; set; }

        public string SecretName
        {
            get => _secretName;
            set { _secretName = value;RaisePropertyChanged(()=>SecretName); }
        }
        
        public string Email
        {
            get => _email;
            set { _email = value; RaisePropertyChanged(()=>Email); }
        }

        public TicketSystem SelectedTicketSystem
        {
            get => _selectedTicketSystem;
            set
            {
                _selectedTicketSystem = value;
                RaisePropertyChanged(()=>SelectedTicketSystem);
                // Called first so that, for Either, both labels are rebuilt from what has been
                // typed; for the other options they are set below.
                var forceRequireTicketNumber = GetReasonOptions();
                // For None only the reason is starred, for Required only the ticket, and for Both
                // both are, which matches what CanSubmit requires for each option.
                if (forceRequireTicketNumber != SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Either)
                {
                    if (value != null)
                    {
                        TicketSystemFieldName = value.DisplayMessage +
                                                (forceRequireTicketNumber ==
                                                 SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions
                                                     .None
                                                    ? ""
                                                    : " *");
                    }

                    // When value is null the option is None, so the reason label gets " *" and the
                    // ticket label keeps its old text.
                    ReasonFieldName = _reasonFieldNameBase +
                                      (forceRequireTicketNumber !=
                                       SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Required
                                          ? " *"
                                          : "");
                }
            }
        }

        public TimeRange TimeRange
        {
            get => _timerange;
            set
            {
                if (_timerange != value)
                {
                    _timerange = value;
                    RaisePropertyChanged(()=>TimeRange);
                    // Any change of range restarts the window from the current UTC time and forces
                    // the end to be worked out again.
                    SetStartDateTime(DateTime.Now.ToUniversalTime(), true);
                }
            }
        }

        public string TimeZoneName
        {
            // StandardName is the standard-time name even while daylight saving time is in effect.
            get => TimeZoneInfo.Local.StandardName;
        }

        /// <summary>
        /// Builds a new list of every TimeRange value on each read.
        /// </summary>
        public IList<TimeRange> TimeRanges =>
            Enum.GetValues(typeof(TimeRange)).Cast<TimeRange>().ToList();

        public DateTime CurrentServerTime
        {
            get => _currentServerTime;
            set
            {
                _currentServerTime = value;
                RaisePropertyChanged(() => CurrentServerTime);
            }
        }

        public DateTime StartDateTime
        {
            get => _startDateTime;
            set
            {
                SetStartDateTime(value,false);
            }
        }

        public DateTime EndDateTime
        {
            get => _endDateTime;
            set
            {
                // Writes the field directly, because the TimeRange setter would reset both start
                // and end; a hand-picked end makes the range Custom.
                _timerange = TimeRange.Custom;
                RaisePropertyChanged(()=> TimeRange);
                // An end earlier than the start is moved up to the start.
                SetEndDate(value < _startDateTime ? _startDateTime : value);
            }
        }

        private void SetEndDate(DateTime dateTime)
        {
            // The stored end is the value from GetExpirationDate for the current range, not always
            // the date passed in.
            _endDateTime = TimeRangeExtensions.GetExpirationDate(_timerange, dateTime);
            EndDateTimeLocal = _endDateTime.ToLocalTime();
            RaisePropertyChanged(()=>EndDateTime);
        }

        public void SetStartDateTime(DateTime dateTime, bool updateEnd)
        {
            var utcDateTimeNow = DateTime.Now.ToUniversalTime();
            // Clamps to now: a start five minutes in the past becomes the current UTC time.
            _startDateTime = dateTime < utcDateTimeNow ? utcDateTimeNow : dateTime;
            StartDateTimeLocal = _startDateTime.ToLocalTime();
            RaisePropertyChanged(()=>StartDateTime);
            
            // The end is rebuilt when asked, when a fixed range must follow the new start, or when
            // the old end now lies before the start.
            if (updateEnd || _timerange != TimeRange.Custom ||
                _endDateTime < _startDateTime)
                this.SetEndDate(_startDateTime);
        }

        public DateTime StartDateTimeLocal
        {
            get => _startDateTimeLocal;
            set
            {
                _startDateTimeLocal = value;
                RaisePropertyChanged(()=>StartDateTimeLocal);
            }
        }

        public DateTime EndDateTimeLocal
        {
            get => _endDateTimeLocal;
            set
            {
                _endDateTimeLocal = value;
                RaisePropertyChanged(()=>EndDateTimeLocal);
            }
        }

        public string TicketSystemFieldName
        {
            get => _ticketSystemFieldName;
            set
            {
                _ticketSystemFieldName = value;
                RaisePropertyChanged(()=>TicketSystemFieldName);
            }
        }

        public string TicketSystemField
        {
            get => _ticketSystemField;
            set
            {
                _ticketSystemField = value;
                RaisePropertyChanged(()=>TicketSystemField);
                // Called for its effect of refreshing the labels when the option is Either, since
                // typing a ticket number changes which field is still required.
                var forceRequireTicketNumber = GetReasonOptions();
            }
        }

        public string ReasonFieldName
        {
            get => _reasonFieldName;
            set
            {
                _reasonFieldName = value;
                RaisePropertyChanged(()=>ReasonFieldName);
            }
        }

        public string Comment
        {
            get => _comment;
            set
            {
                _comment = value;
                RaisePropertyChanged(()=>Comment);
                // Refreshes the labels for Either in the same way as typing a ticket number does.
                var forceRequireTicketNumber = GetReasonOptions();
            }
        }

        private async void SubmitCommandAction()
        {
            // Turns Submit off before the request starts, so a second click cannot send another
            // request.
            _submitting = true;
            UpdateCommands();

            SecretData secretData = null;
            // The wait state covers only the network request, not the validation or the closing of
            // the dialog.
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                secretData = await RequestSecretAccessAsync();
            }
            ForseValidation();

            // With no errors the dialog closes with Result true; otherwise it stays open, and
            // resetting _submitting below lets the user try again.
            if (!HasErrors)
            {
                await FinishDialog(new UnlockSecretResponse{Result = true, SecretData = secretData});
                _exMessage = null;
            }
            _submitting = false;
            UpdateCommands();
        }

        private async Task<SecretData> RequestSecretAccessAsync()
        {
            SecretData secretData = null;
            // Cleared first so that an error from an earlier attempt does not block this one.
            _exMessage = string.Empty;
            var accessSecret = new AccessSecret
            {
                SecretId = _secret.Id,
                StartDate = StartDateTime,
                ExpirationDate = EndDateTime,
                TicketSystemId = SelectedTicketSystem?.Id,
                Comment = Comment,
                TicketNumber = TicketSystemField
            };
            try
            {
                // Runs on the thread pool; secretData is written from inside the lambda and stays
                // null when the request fails.
                await Task.Run(async () =>
                {
                    var accessSecretResult = await _dataProvider.RequestSecretAccess(accessSecret);

                    if (!accessSecretResult.IsSuccess)
                    {
                        // A refused request is treated as a failure but is not logged; only
                        // exceptions are.
                        _exMessage = accessSecretResult.ErrorMessage;
                        return;
                    }

                    // Reads the secret's state again after access has been granted, and returns it
                    // to the caller in the response.
                    secretData = await _dataProvider.GetSecretState(_secret.Id);
                });
            }
            catch (Exception ex)
            {
                _exMessage = ex.Message;
                _logger.Error(string.Format("Secret access request failed: {0}", ex));
            }

            return secretData;
        }

        /// <summary>
        /// Finishes the dialog with Result false and no secret data.
        /// </summary>
        private async void CancelCommandAction()
        {
            await FinishDialog(new UnlockSecretResponse{Result = false});
        }

        private bool CanSubmit()
        {
            if (_submitting)
                return false;
            var hasTicketNumber = !string.IsNullOrWhiteSpace(TicketSystemField);
            var hasReason = !string.IsNullOrWhiteSpace(Comment);
            // With no ticket system selected the option is None, so only a reason is needed.
            var requiredOptions = SelectedTicketSystem?.ForceRequireTicketNumber ??
                                  SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.None;
            switch (requiredOptions)
            {
                case SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Both:
                    return hasTicketNumber && hasReason;
                case SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.None:
                    return hasReason;
                case SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Required:
                    return hasTicketNumber;
                default:
                    // Either, and any other value, accepts a ticket number, a reason or both.
                    return hasTicketNumber || hasReason;

            }
        }

        public override void Prepare(UnlockSecretRequest request)
        {
            base.Prepare();
            _secret = request.Secret;
            _secretName = _secret.Name;
            Email = request.User.Email;
            // Set before the start time, because a change of range resets the start and the end.
            TimeRange = TimeRange.Custom;
            _dataProvider = request.DataProvider;
            IsTicketSystemRequired = request.TicketSystems != null && request.TicketSystems.Any();
            // With a Custom range the end moves only if it lies before this start, as it does
            // while the end is still unset.
            StartDateTime = CurrentServerTime = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
            TicketSystems = !IsTicketSystemRequired? null : new MvxObservableCollection<TicketSystem>(request.TicketSystems);
            // Must come before SelectedTicketSystem is set, because that setter builds the labels
            // from this text.
            _reasonFieldNameBase = localization.GetText("UnlockReasonFieldName","Unlock Reason");
            SelectedTicketSystem = TicketSystems?.FirstOrDefault();
            RaisePropertyChanged(() => SelectedTicketSystem);
        }

        /// <summary>
        /// Closing the dialog any other way counts as a cancel.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommandAction();
        }

        protected override FluentValidation.Results.ValidationResult ValidateModel(IValidation validation)
        {
            var result = new FluentValidation.Results.ValidationResult();
            if (!string.IsNullOrEmpty(_exMessage))
            {
                // One failure with an empty property name, so the message belongs to the form as a
                // whole rather than to one field.
                var validationErrors = new List<FluentValidation.Results.ValidationFailure>()
                {
                    new FluentValidation.Results.ValidationFailure("",_exMessage)
                };
                result = new FluentValidation.Results.ValidationResult(validationErrors);
                // HasErrors follows _exMessage alone, so field contents never block closing the
                // dialog here.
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

        private SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions GetReasonOptions()
        {
            // Defaults to None when no ticket system is selected, the same rule CanSubmit uses.
            var forceRequireTicketNumber = _selectedTicketSystem?.ForceRequireTicketNumber ??
                                           SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.None;
            if (forceRequireTicketNumber == SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Either)
            {
                var hasTicketNumber = !string.IsNullOrWhiteSpace(TicketSystemField);
                var hasReason = !string.IsNullOrWhiteSpace(Comment);
                // Under Either both labels stay starred until one field is filled: with only a
                // reason typed, the ticket label loses its " *" and the reason label keeps it.
                TicketSystemFieldName = _selectedTicketSystem.DisplayMessage + (!(!hasTicketNumber && hasReason) ? " *" : "");
                ReasonFieldName = _reasonFieldNameBase + (!(!hasReason && hasTicketNumber) ? " *" : "");
            }
            return forceRequireTicketNumber;
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Re-checks the commands after each notification so Submit turns on or off as the user
            // types; NotIntercepted lets the notification go ahead.
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
