/*
 * Drives a multi-step dialog for setting up a secret server connection. In step 1 the user enters
 * a name and URL. Next may enforce HTTPS and run a TLS check before moving to step 2. Once the
 * base class reports the connection, the dialog moves to step 3 and loads secret templates. There
 * the user checks templates, searches them or toggles all visible ones, and Finish writes the
 * checked ids into the repository and closes with a response. Selection is tracked in three places
 * that must agree: SecretTemplates (full list), SecretTemplatesFiltered (search view over the same
 * item instances) and SelectedItemsCount/SelectionState.
 */
using AutoMapper;
using Autofac.Features.OwnedInstances;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Converters;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// Subclasses supply the preselected template ids (Templates), the Finish gate (HasChanges) and
    /// the reaction to selection changes (UpdateSecretTemplates).
    /// </summary>
    public abstract class ModifySecretServerDialogViewModel<TRequest> : ConnectSecretServerDialogViewModel<TRequest>
    {
        public ModifySecretServerDialogViewModel(
            IMvxNavigationService navigationService, 
            ILocalization localization,
            IValidation validation,
            IMapper mapper,
            ISecretServerConnectionManager connectionManager,
            IAppSettings appSettings,
            Owned<ISecretServerDataProvider> dataProvider,
            IAppWaitStateManager appWaitStateManager,
            IMvxLog log,
            ITlsValidatonManager tlsValidatonManager)
            : base(navigationService, localization, validation, connectionManager, appWaitStateManager, log, appSettings)
        {
            this.mapper = mapper;
            // Only the resolved provider is stored; the Owned wrapper itself is not kept in a
            // field.
            secretServerDataProvider = dataProvider.Value;

            _tlsValidatonManager = tlsValidatonManager;
            SelectSecretTemplateCommand = new MvxCommand<SecretTemplateViewModel>(SelectSecretTemplateAction);
            FinishCommand = new MvxCommand(onFinish, canFinish);
            NextCommand = new MvxCommand(onCommandNext, canCommandNext);
            BackCommand = new MvxCommand(onCommandBack);
        }

        public IMvxCommand NextCommand { get; private set; }
        public IMvxCommand BackCommand { get; private set; }
        public IMvxCommand FinishCommand { get; private set; }
        public IMvxCommand SelectSecretTemplateCommand { get; private set; }


        private SelectionState selectionState;
        /// <summary>
        /// Set by VerifyServerCert and copied into ErrorMessage by onCommandNext when verification
        /// fails.
        /// </summary>
        private string error;

        /// <summary>
        /// Next stays disabled while a connection attempt runs or while either the name or the URL
        /// is blank or whitespace.
        /// </summary>
        private bool canCommandNext() => !Connecting && !string.IsNullOrWhiteSpace(SSName) && !string.IsNullOrWhiteSpace(SSUrl);

        /// <summary>
        /// Clears earlier errors first, so a stale message never survives a new attempt. An HTTPS
        /// failure stops here without contacting the server.
        /// </summary>
        private async void onCommandNext()
        {        

            HasErrors = false;
            ErrorMessage = "";
            if (appSettings.SSHttpsCheckEnabled && !HasValidHttpsUrl())
            {
                ErrorMessage = localization.GetValidationText("Login_Error_NotHttpsUrl");
                HasErrors = true;
                return;
            }
            // With AlwaysCheck the server is verified for every auth type. With
            // CheckForUseCredentials it is verified only for UserPassword, so IntegratedSSO goes
            // straight to step 2. Any other setting also goes straight to step 2.
            if (appSettings.SSUrlVerificationType == (int)(SSUrlVerificationType.AlwaysCheck) || (appSettings.SSUrlVerificationType == (int)SSUrlVerificationType.CheckForUseCredentials && AuthType == SecretServerAuthType.UserPassword))
            {
                Connecting = true;
                bool verified;
                // The wait state is disposed as soon as verification ends, and Connecting (read by
                // canCommandNext) stays true for the whole check.
                using (await AppWaitState.CreateWaitState(this.appWaitStateManager))
                {
                    verified = await VerifyServerCert();
                }
                Connecting = false;

                if (verified)
                    CurrentStep = 2;
                else {
                    ErrorMessage = error;
                    HasErrors = true;
                        }
            }
            else
            {
                CurrentStep = 2;
            }
        }
        private bool HasValidHttpsUrl()
        {
            try
            {
                Uri uri = new Uri(SSUrl);
                return uri.Scheme == Uri.UriSchemeHttps;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// TLS validation runs only for HTTPS URLs; a non-HTTPS URL skips it and counts as
        /// verified. Every failure path leaves a message in error and returns false.
        /// </summary>
        private async Task<bool> VerifyServerCert()
        {

            error = null;
            try
            {
                if (HasValidHttpsUrl())
                {
                    var result = await _tlsValidatonManager.Validate(SSUrl);
                    if (!result.IsSuccess)
                    {
                        error = localization.GetValidationText("Login_Error");
                        return false;
                    }
                    // When the validator allows bypassing HTTPS errors, IntegratedSSO returns
                    // success at once, without setting BypassCert or LoginUrl. Other auth types
                    // set BypassCert and continue.
                    if (result.BypassHttpsErrors)
                    {
                        if (AuthType == SecretServerAuthType.IntegratedSSO)
                        {
                            return true;
                        }
                        BypassCert = true;
                    }
                }
                // Reached on each successful path except the IntegratedSSO bypass above.
                LoginUrl = AlreadyLoggedInUrl;
                return true;
            }
            catch (HttpRequestException ex)
            {
                string message;
                // Uses the SSL-specific message when DetectSSLException recognises the exception,
                // otherwise the generic login error.
                error = Utills.DetectSSLException(ex, out message) ? message : localization.GetValidationText("Login_Error");
                log.Error(string.Format("Server cert verify failed with error={0}, ex={1}", error, ex));
                return false;
            }
            catch (Exception ex)
            {
                error = localization.GetValidationText("Login_Error");
                log.Error(string.Format("Server cert verify failed with error: {0}", ex));
                return false;
            }
        }


        /// <summary>
        /// On failure the error is shown and the template collections keep their previous contents.
        /// On success both collections are built from the same list, so they hold the same item
        /// instances. This is what lets IndexOf on SecretTemplates find items taken from the
        /// filtered list. Setting SecretTemplatesFiltered also counts the preselected items.
        /// </summary>
        protected override async void UpdateAfterConnection()
        {
            List<SecretTemplateViewModel> templates;
            try
            {
                templates = await GetSecretTemplatesFromServer();
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Loading secret templates failed with error: {0}", ex));
                ErrorMessage = localization.GetValidationText("Login_Error");
                HasErrors = true;
                return;
            }
            this.templatesFromServer = templates;
            SecretServerRepository.ConnectionManagerSettings = connection.ConnectionManagerSettings;
            SecretTemplates = new MvxObservableCollection<SecretTemplateViewModel>(this.templatesFromServer);
            SecretTemplatesFiltered = new MvxObservableCollection<SecretTemplateViewModel>(this.templatesFromServer);
        }
        /// <summary>
        /// Step 3 is the only step in which SearchSecretTemplate filters the list.
        /// </summary>
        protected override void ConnectionCompleted()
        {
            CurrentStep = 3;
        }

        /// <summary>
        /// Template ids to pre-check when the list is loaded; GetSecretTemplatesFromServer tests
        /// each template's Id against this array.
        /// </summary>
        protected virtual string[] Templates => null;

        /// <summary>
        /// Called after every change to the checked state, whether from a single toggle or from
        /// select-all.
        /// </summary>
        public virtual void UpdateSecretTemplates()
        {
        }

        protected List<SecretTemplateViewModel> templatesFromServer;
        private readonly ITlsValidatonManager _tlsValidatonManager;
        private readonly ISecretServerDataProvider secretServerDataProvider;

        private async Task<List<SecretTemplateViewModel>> GetSecretTemplatesFromServer()
        {
            // The provider must have the current connection attached before it is queried.
            secretServerDataProvider.AttachConnection(connection);

            var secretTemplates = mapper.Map<IEnumerable<SecretTemplateViewModel>>(await secretServerDataProvider.GetSecretTemplates()).ToList();
            secretTemplates.ForEach(s => s.IsChecked = Templates.Contains(s.Id));
            return secretTemplates;
        }

        /// <summary>
        /// Changes the count by exactly one per call, so the count stays correct only if each call
        /// follows a single toggle of that item.
        /// </summary>
        public void SelectSecretTemplateAction(SecretTemplateViewModel secretTemplateViewModel)
        {
            SecretTemplates[SecretTemplates.IndexOf(secretTemplateViewModel)].IsChecked = secretTemplateViewModel.IsChecked;
            SelectedItemsCount += (secretTemplateViewModel.IsChecked) ? 1 : -1;
            UpdateSecretTemplates();
            UpdateCommands();
        }

        /// <summary>
        /// Defaults to true, so by default Finish depends only on at least one template being
        /// checked.
        /// </summary>
        protected virtual bool HasChanges => true;

        private bool canFinish()
        {
            // A null SecretTemplates, before templates are loaded, disables Finish.
            var templates = SecretTemplates?.FirstOrDefault(s => s.IsChecked);
            return templates != null && HasChanges;
        }

        /// <summary>
        /// Finish dialog
        /// </summary>
        private async void onFinish()
        {
            // Reads the full list, not the filtered one, so checked templates hidden by the
            // current search are still saved.
            SecretServerRepository.SecretTempletes = SecretTemplates.Where(a => a.IsChecked).Select(s => s.Id).ToArray();
            // For UserPassword, the user name and password on the repository are set to empty
            // before it is returned in the response.
            if (AuthType == Common.Constants.SecretServerAuthType.UserPassword)
            {
                SecretServerRepository.UserName = string.Empty;
                SecretServerRepository.Password = string.Empty;
            }
            await FinishDialog(new SecretServerConnectDialogResponse
            {
                Repository = SecretServerRepository,
                Connection = connection,
                Result = true
            });
        }

        private void onCommandBack()
        {
            // The step never drops below 1.
            if (CurrentStep > 1)
                --CurrentStep;

            // CurrentStep has already been decremented here, so when going back from step 3 the
            // search setter does not re-filter.
            SearchSecretTemplate = string.Empty;
            if (CurrentStep < 2)
                LoginUrl = null;
        }

        private int currentStep = 1;
        /// <summary>
        /// 1 is the server details step, 2 follows a successful Next, and 3 follows
        /// ConnectionCompleted. The property raises a change notification on every set, even when
        /// the value is unchanged.
        /// </summary>
        public int CurrentStep
        {
            get => currentStep;
            set
            {
                currentStep = value;
                RaisePropertyChanged(() => CurrentStep);
            }
        }

        private int selectedItemsCount;
        public SelectionState SelectionState
        {
            get => selectionState;
            set
            {
                selectionState = value;
                RaisePropertyChanged(() => SelectionState);
            }
        }

        /// <summary>
        /// The getter is true only when every visible item is checked. The setter checks or
        /// unchecks each filtered item and its entry in SecretTemplates. For example, with 10
        /// templates and a search showing 3, setting true checks 3, SelectedItemsCount becomes 3
        /// and the state becomes All.
        /// </summary>
        public bool NeedToSelectLoadingItems {
            get => selectionState == SelectionState.All;
            set
            {
                for (int i = 0; i < SecretTemplatesFiltered.Count; i++)
                {
                    SecretTemplates[SecretTemplates.IndexOf(SecretTemplatesFiltered[i])].IsChecked = SecretTemplatesFiltered[i].IsChecked = value;
                }

                UpdateSecretTemplates();
                SelectedItemsCount = value ? ItemsCount : 0;
            }
        }

        /// <summary>
        /// Counts the filtered list, not the full one, and is 0 before it exists.
        /// </summary>
        public int ItemsCount => SecretTemplatesFiltered?.Count ?? 0 ;

        public int SelectedItemsCount
        {
            get => selectedItemsCount;
            set
            {
                selectedItemsCount = value;

                // A count of 0 or less gives None, a count equal to ItemsCount gives All, and
                // anything else gives Some. For example, 2 of 5 gives Some.
                SelectionState = (selectedItemsCount <= 0) ? SelectionState.None : selectedItemsCount == ItemsCount ? SelectionState.All : SelectionState.Some;

                RaisePropertyChanged(() => SelectedItemsCount);
                RaisePropertyChanged(() => ItemsCount);
            }
        }

        private MvxObservableCollection<SecretTemplateViewModel> secretTemplates;
        public MvxObservableCollection<SecretTemplateViewModel> SecretTemplates
        {
            get => secretTemplates;
            set
            {
                secretTemplates = value;
                RaisePropertyChanged(() => ItemsCount);
                RaisePropertyChanged(() => SecretTemplates);
            }
        }

        private MvxObservableCollection<SecretTemplateViewModel> _secretTemplatesFiltered;
        public MvxObservableCollection<SecretTemplateViewModel> SecretTemplatesFiltered
        {
            get => _secretTemplatesFiltered;
            set
            {
                _secretTemplatesFiltered = value;
                RaisePropertyChanged(() => SecretTemplatesFiltered);
                // Recounts the checked items in the new collection; the value is used directly, so
                // it must not be null.
                SelectedItemsCount = SecretTemplatesFiltered.Where(t => t.IsChecked).Count();
            }
        }

        private string searchSecretTemplate;
        public string SearchSecretTemplate
        {
            get => searchSecretTemplate;
            set
            {
                searchSecretTemplate = value;
                RaisePropertyChanged(() => SearchSecretTemplate);
                // Outside step 3 only the text is stored. In step 3 the existing collection is
                // refilled in place with a case-insensitive substring match on Name over the
                // loaded templates. Blank text restores the whole SecretTemplates list.
                if (CurrentStep == 3)
                {
                    SecretTemplatesFiltered.Clear();
                    if (!string.IsNullOrWhiteSpace(SearchSecretTemplate))
                    {
                        SecretTemplatesFiltered.ReplaceWith(templatesFromServer.Where(c => c.Name.ToLowerInvariant().Contains(SearchSecretTemplate.ToLowerInvariant())).ToList());
                    } else
                    {
                        SecretTemplatesFiltered.ReplaceWith(SecretTemplates.ToList());
                    }

                }
            }
        }

        protected readonly IMapper mapper;

        /// <summary>
        /// Refreshes the enabled state of Next and Finish after the base class's own refresh.
        /// SelectSecretTemplateAction calls it after each toggle.
        /// </summary>
        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            NextCommand.RaiseCanExecuteChanged();
            FinishCommand.RaiseCanExecuteChanged();
        }
    }
}
