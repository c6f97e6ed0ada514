/*
 * A base dialog view model for editing the credentials of a repository entity, where the user
 * picks none, embedded user name and password, inherited, or a secret server secret. The choice
 * and its details live in bindable properties, and SetCredentials and GetCredentials convert
 * between those properties and Credentials objects. IsEqualCredentials compares GetCredentials
 * against an earlier Credentials to tell whether anything changed. Prepare runs when the dialog
 * opens: it finds the effective credentials of the request's parent folder, possibly through an
 * asynchronous lookup, and fills the ParentFolderCredentials display properties. The select-secret
 * command opens a secret picker and copies the chosen secret into the secret server fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// TRequest is constrained to RepositoryEntityRequest so that Prepare can read its
    /// ParentFolder; subclasses supply the concrete request and response types.
    /// </summary>
    public abstract class RepositoryEntityDialogViewModel<TRequest,TResponse> 
        : DialogWithValidationViewModelBase<TRequest, TResponse>  
        where  TRequest : RepositoryEntityRequest
    {
        /// <summary>
        /// Used only by Prepare, to resolve credentials that the parent folder inherits from
        /// further up.
        /// </summary>
        private readonly ILocalRepositoryContentManager _localSecretManager;
        /// <summary>
        /// Read in Prepare to derive DisableStoreCredentials, and left protected so subclasses can
        /// consult other settings.
        /// </summary>
        protected readonly IAppSettings appSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryEntityDialogViewModel{TRequest, TResponse}"/> class.
        /// </summary>
        public RepositoryEntityDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation, IAppWaitStateManager appWaitStateManager, 
            ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings) : base(navigationService, localization, validation, appWaitStateManager)
        {
            _localSecretManager = localSecretManager;
            this.appSettings = appSettings;
            SelectSecretCommand = new MvxCommand(OnSelectSecret);
            // The view hands over a SecureString directly, and it is stored in SecurePassword with
            // a change notification, without passing through the plain-text Password setter.
            SetPasswordCommand = new MvxCommand<SecureString>(s => SecurePassword = s);
        }

        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }

        public IMvxCommand SelectSecretCommand { get; private set; }


        /// <summary>
        /// Holds the parent folder's effective credentials found by Prepare, or null, and not the
        /// credentials of the entity being edited.
        /// </summary>
        public Credentials Credentails { get; set; }
        public CredentialsType CredentialsType { get; set; }
        /// <summary>
        /// These four plain properties raise no change notifications; SetCredentials,
        /// OnSelectSecret and Prepare write them and GetCredentials reads them.
        /// </summary>
        public string SecretRepositoryId { get; set; }
        public string SecretRepositoryUrl { get; set; }
        public string SecretTemplateName { get; set; }
        public string SecretId { get; set; }
        private string _secretName = "";
        public string SecretName
        {
            get => _secretName;
            set
            {
                _secretName = value;
                RaisePropertyChanged(()=>SecretName);
            }
        }

        private string _userName = "";
        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(()=>UserName);
            }
        }
        private SecureString _securePassword;

        public SecureString SecurePassword
        {
            get { return _securePassword; }
            set
            {
                _securePassword = value;
                RaisePropertyChanged(() => SecurePassword);
            }
        }
        /// <summary>
        /// The getter always returns an empty string, so reading Password never yields the stored
        /// text; the setter converts the value with ToSecureString and stores it through
        /// SecurePassword.
        /// </summary>
        public string Password { get { return ""; } set { SecurePassword = value.ToSecureString(); } }
        SecretViewModel _selectedSecret = null;

        public SecretViewModel SelectedSecret
        {
            get => _selectedSecret;
            set
            {
                _selectedSecret = value;
                RaisePropertyChanged(() => SelectedSecret);
            }
        }
        /// <summary>
        /// Drives GetCredentials and CanSaveCredentials: the enum value chosen here decides which
        /// of the fields above are used.
        /// </summary>
        CredentialsType _selectedCredential;

        public CredentialsType SelectedCredential
        {
            get => _selectedCredential;
            set
            {
                _selectedCredential = value;
                RaisePropertyChanged(() => SelectedCredential);
            }
        }


        string _parentFolderCredentialsHeader;
        public string ParentFolderCredentialsHeader
        {
            get => _parentFolderCredentialsHeader;
            set
            {
                _parentFolderCredentialsHeader = value;
                RaisePropertyChanged(() => ParentFolderCredentialsHeader);
            }
        }

        string _parentFolderCredentialsValue;

        public string ParentFolderCredentialsValue
        {
            get => _parentFolderCredentialsValue;
            set
            {
                _parentFolderCredentialsValue = value;
                RaisePropertyChanged(() => ParentFolderCredentialsValue);
            }
        }
        string _parentFolderCredentialsPath;

        public string ParentFolderCredentialsPath
        {
            get => _parentFolderCredentialsPath;
            set
            {
                _parentFolderCredentialsPath = value;
                RaisePropertyChanged(() => ParentFolderCredentialsPath);
            }
        }

        public bool DisableStoreCredentials { get => _disableStoreCredentials; set {
                _disableStoreCredentials = value;
                RaisePropertyChanged(() => DisableStoreCredentials); } 
        }

        bool _disableStoreCredentials;

        /// <summary>
        /// Builds a new list of every CredentialsType value, in declaration order, on each read.
        /// </summary>
        public IList<CredentialsType> ConnectionCredentials => Enum.GetValues(typeof(CredentialsType)).Cast<CredentialsType>().ToList();

        /// <summary>
        /// Being async void, Prepare returns to its caller at the first await, so callers cannot
        /// wait for it; properties set after the lookup reach the view later through change
        /// notifications.
        /// </summary>
        public override async void Prepare(TRequest request)
        {
            base.Prepare(request);

            // Storing credentials is disabled exactly when the setting disallows saving
            // credentials for local secrets.
            DisableStoreCredentials = !appSettings.IsSavingCredentialsForLocalSecretsAllowed;
            SecretFolder parent = null;
            // Cleared first so a repeated Prepare does not keep a previous parent's credentials.
            Credentails = null;
            if (request.ParentFolder != null)
            {
                // A parent with no credentials, or one marked Inherited, defers to an ancestor, so
                // the manager is asked; its result is used only when it carries credentials,
                // otherwise Credentails stays null.
                if (request.ParentFolder.Credentials == null || request.ParentFolder.Credentials.CredentialsType == CredentialsType.Inherited)
                {
                    var folderLoaded = await _localSecretManager.GetParentCredentialsInheritedFrom(request.ParentFolder);

             
                    if (folderLoaded != null && folderLoaded.Credentials != null)
                    {
                        Credentails = folderLoaded.Credentials;
                        parent = folderLoaded;
                    }                        
                }
                else
                {
                    // A parent with its own non-inherited credentials supplies them directly, with
                    // no lookup.
                    Credentails = request.ParentFolder.Credentials;
                    parent = request.ParentFolder;
                }
            }
            // With nothing found, only the path shows the no-credentials text; header and value
            // keep whatever they held.
            if (Credentails == null)
            {
                ParentFolderCredentialsPath = TextSource.GetText(TextConstants.NoCredentials);
            }
            else
                switch (Credentails)
                {
                    // Only the user name is displayed, never the password; parent is non-null here
                    // because it is always assigned together with Credentails.
                    case EmbededCredentials embedded:
                        {                            
                            ParentFolderCredentialsPath = parent.FullPath;
                            ParentFolderCredentialsHeader = TextSource.GetText(TextConstants.UserName);
                            ParentFolderCredentialsValue = embedded.UserName;
                           

                            break;
                        }

                    // Any credentials type matched by neither case leaves all three display
                    // properties unchanged.
                    case SecretServerCredentials secretServer:
                        {
                            ParentFolderCredentialsPath = parent.FullPath;
                            ParentFolderCredentialsHeader = TextSource.GetText(TextConstants.SecretName);
                            ParentFolderCredentialsValue = secretServer.SecretName;
                            // Also copies the repository id into the editable field, so a later
                            // GetCredentials of the secret server type carries it unless
                            // SetCredentials or OnSelectSecret replaces it.
                            SecretRepositoryId = secretServer.SecretRepositoryId;
                            break;
                        }
                }
        }
        
        /// <summary>
        /// Null selects None; the three handled types fill their fields and select themselves, and
        /// any other type leaves SelectedCredential as it was.
        /// </summary>
        public void SetCredentials(Credentials credentials)
        {
            if (credentials == null)
            {
                SelectedCredential = CredentialsType.None;
                return;
            }
            switch (credentials.CredentialsType)
            {
                case CredentialsType.Embedded:
                    // Assigned through the Password setter, so the plain text is turned into a
                    // SecureString.
                    Password = (credentials as EmbededCredentials).Password;
                    UserName = (credentials as EmbededCredentials).UserName;
                    SelectedCredential = CredentialsType.Embedded;
                    break;
                case CredentialsType.Inherited:
                    SelectedCredential = CredentialsType.Inherited;
                    break;
                case CredentialsType.SecretServer:
                    var ss = credentials as SecretServerCredentials;
                    SecretRepositoryId = ss.SecretRepositoryId;
                    SecretRepositoryUrl = ss.SecretServerUrl;
                    SecretId = ss.SecretId;
                    SecretName = ss.SecretName;
                    SecretTemplateName = ss.SecretTemplateName;
                    SelectedCredential = CredentialsType.SecretServer;
                    break;
            }
        }
        /// <summary>
        /// Builds new credentials from SelectedCredential; Embedded turns SecurePassword back into
        /// plain text through NetworkCredential, and None or any other value returns null.
        /// </summary>
        public Credentials GetCredentials()
        {
            switch (SelectedCredential)
            {
                case CredentialsType.Embedded:
                    return new EmbededCredentials
                    {
                        Password = new System.Net.NetworkCredential(string.Empty, SecurePassword).Password,
                        UserName = UserName,
                    };

                case CredentialsType.Inherited:
                    return new InheritedCredentials();
                case CredentialsType.SecretServer:
                    return new SecretServerCredentials
                    {
                        SecretRepositoryId = SecretRepositoryId,
                        SecretId = SecretId,
                        SecretName = SecretName,
                        SecretServerUrl = SecretRepositoryUrl,
                        SecretTemplateName = SecretTemplateName
                    };
                default:
                    return null;
            }

        }

        [SuppressMessage("Critical Code Smell", "S1226:Method parameters, caught exceptions and foreach variables' initial values should not be ignored", MessageId = "oldCredentials", Justification = "<Pending>")]
        protected virtual bool IsEqualCredentials(Credentials oldCredentials)
        {
            // Outcomes: both null are equal; same type compares per type; differing types count as
            // equal only when the new choice is a secret server and no secret was picked in this
            // dialog.
            var isEqual = false;
            var newCredentials = GetCredentials();
          
            if (newCredentials == null && oldCredentials == null)
                isEqual = true;
            else if (newCredentials?.CredentialsType == oldCredentials?.CredentialsType)
            {
                switch (newCredentials.CredentialsType)
                {
                    case CredentialsType.Embedded:                       
                       
                        // Passwords match when equal or when both are blank; for example an old
                        // empty password and a new one of only spaces compare equal, provided the
                        // user names also match.
                        if (((oldCredentials as EmbededCredentials).Password == new System.Net.NetworkCredential(string.Empty, SecurePassword).Password ||

                        (string.IsNullOrWhiteSpace((oldCredentials as EmbededCredentials).Password) &&
                               string.IsNullOrWhiteSpace(new System.Net.NetworkCredential(string.Empty, SecurePassword).Password)))
                            &&
                            (oldCredentials as EmbededCredentials).UserName == UserName)
                           isEqual = true;


                        break;
                    case CredentialsType.Inherited:
                        isEqual = true;                         
                        break;
                    case CredentialsType.SecretServer:
                        // Only the secret id and repository id are compared, so differences in
                        // name, URL or template alone do not count as a change.
                        isEqual = (oldCredentials as SecretServerCredentials).SecretId == SecretId &&
                                  (oldCredentials as SecretServerCredentials).SecretRepositoryId ==
                                  SecretRepositoryId;
                        break;
                }
            }
            else if(newCredentials?.CredentialsType == CredentialsType.SecretServer && SelectedSecret == null)
            {
                isEqual = true;
            }

            return isEqual;
        }

        /// <summary>
        /// Only the secret server choice has a requirement: a non-blank SecretId, which is set by
        /// SetCredentials or by picking a secret.
        /// </summary>
        protected virtual bool CanSaveCredentials()
        {
            return SelectedCredential != CredentialsType.SecretServer || !string.IsNullOrWhiteSpace(SecretId);
        }

        async void OnSelectSecret()
        {
            // The picker takes no input, hence the empty request; a null response or a Result
            // other than true leaves every field untouched.
            var response = await navigationService.Navigate<SelectSecretServerSecretDialogViewModel, DummyRequest,
                SelectSecretServerSecretResponse>(new DummyRequest());
            var test = response?.Result;
            if (test == true)
            {

                SecretRepositoryId = response.SelectedSecret.RepositoryId;
                SecretRepositoryUrl = response.SelectedSecretSecretServerUrl;
                // Setting SelectedSecret also makes IsEqualCredentials stop treating an unchanged
                // secret server choice as equal across differing types.
                SelectedSecret = response.SelectedSecret;
                SecretId = SelectedSecret.Id;
                SecretName = SelectedSecret.Name;
                // The template name comes from the picked secret's underlying SecretServerSecret
                // object.
                SecretTemplateName = (SelectedSecret.Secret as SecretServerSecret).TempleteName;
            }

        }
    }
}
